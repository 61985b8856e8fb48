using System.Collections.Generic;
using System.Linq;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    public partial class SettingsController
    {
        /// <summary>
        /// The users of the signed-in member's superior department (the parent of the member's
        /// department); none when the member has no department or it has no parent.
        /// </summary>
        private List<User> GetCurrMemberShipSuperiorGroupUsers(ICBCRMQueryFactory factory, MemberShip memberShip)
        {
            User current = memberShip.Current == null ? null : factory.Query<User>().FirstOrDefault(u => u.Id == memberShip.Current.Id);
            long? superiorId = current == null || current.Group == null ? null : current.Group.ParentId;
            if (!superiorId.HasValue) return new List<User>();
            return factory.Query<User>().Where(u => u.Group.Id == superiorId.Value && u.InRecycleBin == false).ToList();
        }

        /// <summary>
        /// The departments under groupId (the department itself and its direct children; every department
        /// when no id is given), outside the recycle bin, with their posts, whatever the member's data
        /// authority; with isJoin only the departments holding a joined member (User.IsJoin).
        /// </summary>
        private List<Group> GetGroupPostUsersNoAuth(long? groupId, ICBCRMQueryFactory factory, bool? isJoin)
        {
            var list = factory.Create<Group>().Where(g => g.InRecycleBin == false).ToList();
            if (groupId.HasValue && groupId.Value != 0)
            {
                long gid = groupId.Value;
                list = list.Where(g => g.Id == gid || g.ParentId == gid).ToList();
            }
            if (isJoin == true)
            {
                var joined = factory.Query<User>().Where(u => u.IsJoin == true && u.InRecycleBin == false).ToList().Where(u => u.Group != null).Select(u => u.Group.Id).ToList();
                list = list.Where(g => joined.Contains(g.Id)).ToList();
            }
            return list;
        }

        /// <summary>
        /// Adds the area's id to the ids whose sub-areas the area-location list gives next
        /// (GetAreaLocations; name and the country rows are handed along, the list not reading them).
        /// </summary>
        private void getOneOrOthersList(string name, List<string> ids, string id, List<Areastat> countryData)
        {
            ids.Add(id);
        }
    }
}
