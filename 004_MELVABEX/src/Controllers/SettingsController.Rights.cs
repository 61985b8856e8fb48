using System.Collections.Generic;
using System.Linq;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    /// <summary>What the operator-rights piece (.OperatorRights) calls: its result, the plain list query and the users
    /// whose names its handlers show.</summary>
    public partial class SettingsController
    {
        private SysActionResult GetActionResult()
        {
            return new SysActionResult();
        }

        /// <summary>Every T outside the recycle bin, run by Exec(); TKey is T's key type.</summary>
        private SysActionResult SimpleQuery<T, TKey>(ICBCRMQueryFactory factory) where T : Basic<TKey>
        {
            var ret = GetActionResult();
            ret.Data = factory.Query<T>().Where(x => x.InRecycleBin == false).ToList();
            return ret;
        }

        /// <summary>The users, read once per request.</summary>
        private List<User> users
        {
            get { return userList ?? (userList = QueryFactory.Query<User>().ToList()); }
        }
        private List<User> userList;
    }
}
