using System;
using System.Collections.Generic;
using System.Linq;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
    /// <summary>The kind of channel record a delete names (no file names the kinds).</summary>
    public enum Entity { }

    /// <summary>The groups (areas) a member's data is limited to.</summary>
    public class LimitInfo
    {
        public List<Group> Areas { get; set; }
    }

    // The session's member and the services MarketController.ChannelAgents calls over the application's records; the agent relations' state changes, imports and exports no file describes are not written.
    public partial class MarketController
    {
        private User CurrUser { get { return MELVABEXSessionManager.Identity().Current; } }

        private bool CurrIsAdmin { get { return MELVABEXSessionManager.Identity().IsSuperAdmin; } }

        /// <summary>The member's group and the groups above it.</summary>
        private LimitInfo CurrLimit
        {
            get
            {
                var ids = MELVABEXSessionManager.Identity().BelongDeptTree;
                return new LimitInfo { Areas = new EntityBiz<Group>().FindAll().Where(g => ids.Contains(g.Id)).ToList() };
            }
        }

        private List<Contacts> contacts { get { return new EntityBiz<Contacts>().FindAll(); } }

        private MemberShip FindCurrUsertMemberShip(long userId)
        {
            var user = new EntityBiz<User>().FindById(userId);
            return user == null ? null : new MemberShip { Current = user };
        }

        private readonly ChannelMarketService _marketService = new ChannelMarketService();
        private readonly ChannelService _channelService = new ChannelService();
        private readonly ChannelUserService _userService = new ChannelUserService();
        private readonly ChannelEmployeeService _employeeService = new ChannelEmployeeService();
        private readonly SaleTargetRecords _saleTargetDao = new SaleTargetRecords(), _saleTargetService = new SaleTargetRecords();
        private readonly ChannelRecords _userDao = new ChannelRecords(), _employeeDao = new ChannelRecords(), _groupDao = new ChannelRecords(), _dictDao = new ChannelRecords();

        /// <summary>
        /// A user-valued property as {UserName, name, id}, as the agent list writes its creator; a user's group as
        /// {id, name}, as the target list writes a target's group.
        /// </summary>
        private void OnParseManagerListPropEvent(object sender, ParsePropEventArgs args)
        {
            var group = args.Val as Group;
            if (group != null && args.PropName == "Group")
            {
                args.JObject.Add(args.PropName, new JObject { { "id", group.Id }, { "name", group.Name } });
                args.Handled = true;
                return;
            }
            var user = args.Val as User;
            if (user == null) return;
            args.JObject.Add(args.PropName, new JObject { { "UserName", user.UserName }, { "name", user.FullName }, { "id", user.Id } });
            args.Handled = true;
        }

        /// <summary>A member's row needs nothing beyond its properties (OnParseManagerListPropEvent writes his group).</summary>
        private void OnParseManagerListEntityEvent(object sender, ParseEntityEventArgs args)
        {
        }

        /// <summary>A manager's user as {id}, as the agent list writes its users.</summary>
        private void OnParseAgentListEntityEvent(object sender, ParseEntityEventArgs args)
        {
            var manager = args.Entity as ChannelUser;
            if (manager == null || args.PropName != "User") return;
            args.JObject.Add(args.PropName, new JObject { { "id", manager.User } });
            args.Handled = true;
        }

        /// <summary>A page of the records and the size of the whole list.</summary>
        internal static List<T> Page<T>(IEnumerable<T> rows, int start, int limit, out int count) where T : Basic<long>
        {
            var all = rows.OrderByDescending(r => r.Id).ToList();
            count = all.Count;
            return all.Skip(start).Take(limit > 0 ? limit : all.Count).ToList();
        }
    }

    public class ChannelRecords
    {
        public T FindById<T>(long? id) where T : Basic<long> { return new EntityBiz<T>().FindById(id); }

        public T FindByIdLazyWithStatus<T>(long? id) where T : Basic<long> { return FindById<T>(id); }

        public List<T> FindByIds<T>(long[] ids) where T : Basic<long> { return new EntityBiz<T>().FindAll().Where(r => ids.Contains(r.Id)).ToList(); }

        public ChannelArea GetChannelAreaById(long id) { return FindById<ChannelArea>(id); }

        public Group GetById(long? id) { return FindById<Group>(id); }

        public DictionaryData FindById(long id) { return FindById<DictionaryData>(id); }

        /// <summary>The dictionary entry whose member of that name holds the value.</summary>
        public DictionaryData GetDictByValue(string value, string member) { return new EntityBiz<DictionaryData>().FastFindWhere(member, value).FirstOrDefault(); }
    }

    /// <summary>Sale targets by id, removed to the recycle bin, stored, listed a page at a time.</summary>
    public class SaleTargetRecords
    {
        public List<SaleTarget> GetTargets(List<long> ids) { return new ChannelRecords().FindByIds<SaleTarget>(ids.ToArray()); }

        /// <summary>The repository the targets are written through: its writes join the transaction of its Write.</summary>
        public Brivenex.QDF.IDAL.Repository Repository { get { return (Brivenex.QDF.IDAL.Repository)MELVABEXAppContext.GetQueryFactory().NRepository; } }

        public void RemoveAllByIds(long[] ids) { GetTargets(ids.ToList()).ForEach(t => { t.InRecycleBin = true; Repository.Update(t); }); }

        public void Bulkupdate(List<SaleTarget> targets) { targets.ForEach(Repository.SaveOrUpdate); }

        public List<SaleTarget> GetSaleTargetPage(long userId, LimitInfo limit, string search, string orderBy, bool asc, int start, int size, out int count)
        {
            return MarketController.Page(new EntityBiz<SaleTarget>().FindAll(), start, size, out count);
        }
    }

    public class ChannelUserService
    {
        /// <summary>The limit's groups and every group below them.</summary>
        public List<Group> GetAreaGroupsCBChild(LimitInfo limit)
        {
            var all = new EntityBiz<Group>().FindAll();
            var found = limit.Areas.ToList();
            for (var next = found.ToList(); next.Count > 0; found.AddRange(next))
            {
                var ids = next.Select(g => g.Id).ToList();
                next = all.Where(g => g.ParentId.HasValue && ids.Contains(g.ParentId.Value) && !found.Contains(g)).ToList();
            }
            return found;
        }

        /// <summary>The users of those groups whose name or account holds the search text, a page at a time.</summary>
        public List<User> getMelvabexUserPage(List<long> groupIds, int start, int limit, out int count, string orderBy, bool asc, string search)
        {
            var users = new EntityBiz<User>().FindAll().Where(u => u.Group != null && groupIds.Contains(u.Group.Id)
                && (string.IsNullOrEmpty(search) || (u.FullName ?? "").Contains(search) || (u.UserName ?? "").Contains(search)));
            return MarketController.Page(users, start, limit, out count);
        }

        public Channel GetUserChannel(long userId) { throw new NotSupportedException(); }

        public User GetUserByChannelRelHis(ChannelRelHis his) { throw new NotSupportedException(); }
    }

    public class ChannelEmployeeService
    {
        public Employee GetEmpByEmployeeChannelRel(EmployeeChannelRel rel) { return new EntityBiz<Employee>().FindById(rel.Employee); }

        public Employee GetEmpByChannelRelHis(ChannelRelHis his) { throw new NotSupportedException(); }

        public string GetExportEmployeeTemplate(User user, Employee employee) { throw new NotSupportedException(); }
    }

    public class ChannelService
    {
        public List<EmployeeChannelRel> GetEmployeeChannelRel() { return new EntityBiz<EmployeeChannelRel>().FindAll(); }

        public List<EmployeeChannelRel> GetAllEmployeeChannelRels() { return GetEmployeeChannelRel(); }

        public List<ChannelArea> GetAllChannelChilds() { return new EntityBiz<ChannelArea>().FindAll(); }

        public List<ChannelUser> GetChannelUserPage(long userId, LimitInfo limit, string search, string orderBy, bool asc, int start, int size, out int count)
        {
            return MarketController.Page(new EntityBiz<ChannelUser>().FindAll(), start, size, out count);
        }

        public List<EmployeeChannelRel> QueryAgentPage(long dictId, object parent, LimitInfo limit, string search, string orderBy, bool asc, int start, int size, out int count) { throw new NotSupportedException(); }

        public List<ChannelUser> GetChannelUserChannelPage(long channelId, LimitInfo limit, string search, string orderBy, bool asc, int start, int size, out int count) { throw new NotSupportedException(); }

        public EmployeeChannelRel CheckChannelManagerInUse(ChannelUser manager) { throw new NotSupportedException(); }

        public List<EmployeeChannelRel> BatchCheckChannelManagerInUse(List<ChannelUser> managers) { throw new NotSupportedException(); }
    }

    public class ChannelMarketService
    {
        /// <summary>The applications, a page at a time.</summary>
        public List<ChannelApply> QueryChannelApplyPage(LimitInfo limit, string search, string orderBy, bool asc, int start, int size, out int count)
        {
            return MarketController.Page(new EntityBiz<ChannelApply>().FindAll(), start, size, out count);
        }

        /// <summary>The employees now in the channel, a page at a time.</summary>
        public List<EmployeeChannelRel> QueryChannelRelCurPage(long channelId, LimitInfo limit, string search, string orderBy, bool asc, int start, int size, out int count)
        {
            return MarketController.Page(new EntityBiz<EmployeeChannelRel>().FindAll().Where(r => r.Channel == channelId), start, size, out count);
        }

        public List<ChannelRelHis> QueryChannelRelHisPage(long id, ChannelRelStatus status, LimitInfo limit, string search, string orderBy, bool asc, int start, int size, out int count) { throw new NotSupportedException(); }
        public List<ChannelRelHis> QueryChannelRelHisPage(long userId, LimitInfo limit, string search, string orderBy, bool asc, int start, int size, out int count) { throw new NotSupportedException(); }
        public void Trigger(MarketController controller) { throw new NotSupportedException(); }
        public string AggregationDelegate(object records) { throw new NotSupportedException(); }
        public void DeleteChannelRecord(long[] ids, Entity entity) { throw new NotSupportedException(); }
        public void AcceptChanel(User user, long[] cuIds, long[] uIds) { throw new NotSupportedException(); }
        public void RejectChanel(User user, long id, string reason) { throw new NotSupportedException(); }
        public void RejectAgent(User user, long id, string reason) { throw new NotSupportedException(); }
        public void PassChannelApply(User user, long id) { throw new NotSupportedException(); }
        public void RejectChannelApply(User user, long id) { throw new NotSupportedException(); }
        public void BatchRevoke(User user, long[] cuIds, long[] uIds) { throw new NotSupportedException(); }
        public void Revoke(User user, long id, long[] uIds) { throw new NotSupportedException(); }
        public void BatchRestart(User user, long[] cuIds, long[] uIds) { throw new NotSupportedException(); }
        public void Restart(User user, long id, long[] uIds) { throw new NotSupportedException(); }
        public long RestartAgent(User user, long caId, long auId, string reason) { throw new NotSupportedException(); }
        public void RemoveAgent(User user, long id, long[] uIds) { throw new NotSupportedException(); }
        public void BatchRemoveAgent(User user, long[] cuIds, long[] uIds) { throw new NotSupportedException(); }
        public void BatchConfirm(User user, long[] cuIds, long[] uIds) { throw new NotSupportedException(); }
        public void Confirm(User user, long id, long[] uIds) { throw new NotSupportedException(); }
        public void BatchRefuse(User user, long[] cuIds, long[] uIds, string reason) { throw new NotSupportedException(); }
        public void BatchRefuseSend(User user, long[] cuIds, long[] uIds, string reason) { throw new NotSupportedException(); }
        public void Accept(User user, long id, long[] uIds) { throw new NotSupportedException(); }
        public void Remove(User user, long id, long[] uIds) { throw new NotSupportedException(); }
        public void Restore(User user, long id, long[] uIds) { throw new NotSupportedException(); }
        public void BatchRestore(User user, long[] cuIds, long[] uIds) { throw new NotSupportedException(); }
        public void BatchHang(User user, List<EmployeeChannelRel> rels) { throw new NotSupportedException(); }
        public void Hang(User user, EmployeeChannelRel rel) { throw new NotSupportedException(); }
        public void BatchApply(User user, List<EmployeeChannelRel> rels) { throw new NotSupportedException(); }
        public void Apply(User user, EmployeeChannelRel rel) { throw new NotSupportedException(); }
        public void BatchCancel(User user, List<EmployeeChannelRel> rels) { throw new NotSupportedException(); }
        public void Cancel(User user, EmployeeChannelRel rel) { throw new NotSupportedException(); }
        public void DoUploadChannelTarget(string file) { throw new NotSupportedException(); }
        public SysActionResult DoLoadingChanel(string file) { throw new NotSupportedException(); }
        public void DoUploadChannelArea(string file) { throw new NotSupportedException(); }
        public SysActionResult DoLoadingChannelArea(string file) { throw new NotSupportedException(); }
        public void DoUploadAgent(string file) { throw new NotSupportedException(); }
        public SysActionResult DoLoadingAgent(string file) { throw new NotSupportedException(); }
        public SysActionResult DoLoadingManage(string file) { throw new NotSupportedException(); }
        public void DoUploadManagers(string file) { throw new NotSupportedException(); }
        public SysActionResult DoLoadingExcel(string file) { throw new NotSupportedException(); }
        public void DoUploadExcel(string file, User user) { throw new NotSupportedException(); }
    }
}
