using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    // The services and request helpers MarketController.MarketActivities calls: the application's records, the member's data authority, the required-field check.
    public partial class MarketController
    {
        // The activities' rights (20203xx) and the opportunities' (20204xx) as the built pieces use them; publish and the opportunity extras are chosen.
        private const long C_SHOW = 2020301, C_CREATE = 2020302, C_UPDATE = 2020303, C_DELETE = 2020304, C_PUBLISH = 2020305;
        private const long C_READ_SALE = 2020401, C_SALES_VIEW = 2020401, C_SALECREATE = 2020402, C_SALEUPDATE = 2020403, C_SALEDELETE = 2020404,
            C_SALEWARRANT = 2020405, C_SALECHANGEDA = 2020406, C_SALEACTIVATION = 2020407, C_SALEDEACTIVATION = 2020408,
            C_ADD = 2020402, C_EDIT = 2020403, C_REMOVE = 2020404;

        private MemberShip curr { get { return MELVABEXSessionManager.Identity(); } }

        private readonly ActivityServiceSet m_services = new ActivityServiceSet();

        /// <summary>The step's answer; a ValidateError it throws is the answer's message.</summary>
        private SysActionResult<object> ReSet(Func<object> step) { return ReSet<object>(step); }

        private SysActionResult<T> ReSet<T>(Func<object> step)
        {
            try { return new SysActionResult<T> { Result = true, Data = step() }; }
            catch (ValidateError e) { return new SysActionResult<T> { Result = false, Message = e.Message }; }
        }

        private static string FormatBusinessErrMsg(params string[] parts) { return string.Concat(parts); }

        /// <summary>A ValidateError naming the first of the values that is missing.</summary>
        private static void CheckRequireParam(params ParamItem[] items)
        {
            var missing = items.FirstOrDefault(i => i.Value == null || (i.Value as string) == "" || (i.Value is long && (long)i.Value == 0));
            if (missing != null) throw new ValidateError(missing.Name);
        }

        private ActionResult ResetPageQuery<T>(UserRequest request, Func<DataTablesPageQuery> query)
        {
            var page = query();
            return new SysActionResult { Result = true, Data = new Dictionary<string, object> { { "iTotalRecords", page.iTotalRecords }, { "iTotalDisplayRecords", page.iTotalDisplayRecords }, { "aaData", page.rows.ToList() } } };
        }

        private static DictionaryData LookupData(IEnumerable<DictionaryData> entries, long? id) { return entries.FirstOrDefault(d => d.Id == id); }

        private static List<DictionaryData> GetAllSalesChanceExtParams() { return new EntityBiz<DictionaryData>().FindAll(); }

        private static string[] JoinArray(string[] first, string[] second) { return first.Concat(second).ToArray(); }
    }

    public class ValidateError : Exception
    {
        public ValidateError(string message) : base(message) { }
    }

    public class SysActionResult<T>
    {
        public bool Result { get; set; }
        public string Message { get; set; }
        public object Data { get; set; }
    }

    public class ParamItem
    {
        public object Value { get; protected set; }
        public string Name { get; protected set; }
    }

    public class ParamItem<T> : ParamItem
    {
        public ParamItem(object value, string name) { Value = value; Name = name; }
    }

    public class SqlKV
    {
        public SqlKV(string key, object value) { Key = key; Value = value; }
        public string Key { get; private set; }
        public object Value { get; private set; }
    }

    public enum BinaryBehavior { I, N, A }

    public class Expr
    {
        public Expr() { }
        public Expr(string left, BinaryBehavior op, object[] right, BinaryBehavior join = BinaryBehavior.A) { Left = left; Op = op; Right = right; }
        public string Left { get; set; }
        public BinaryBehavior Op { get; set; }
        public object Right { get; set; }
    }

    public class QueryScope
    {
        public string fromSql { get; set; }
        public Dictionary<string, object> setValues { get; set; }
    }

    /// <summary>A list request: its view's right, its conditions and the page (DataTables' start and length).</summary>
    public class UserRequest
    {
        public long ViewID { get; set; }
        public List<Expr> Conditions { get; set; } = new List<Expr>();
        public QueryScope QueryScope { get; set; } = new QueryScope();
        public int iDisplayStart { get; set; }
        public int iDisplayLength { get; set; }
    }

    public class DataTablesPageQuery
    {
        private readonly int pageSize;

        public DataTablesPageQuery(IQueryable<MarketActivity> rows, int total, int display, int pageSize = 0)
        {
            this.rows = rows; iTotalRecords = total; iTotalDisplayRecords = display; this.pageSize = pageSize;
        }

        public IQueryable<MarketActivity> rows { get; private set; }
        public int iTotalRecords { get; private set; }
        public int iTotalDisplayRecords { get; private set; }

        public Tuple<int, int> ReadPageSize() { return Tuple.Create(pageSize > 0 ? pageSize : iTotalDisplayRecords, 0); }
    }

    public static class ObjectUtil
    {
        /// <summary>Empty numbers of the record start at 0 (an activity is unpublished).</summary>
        public static void SetPropDefVal(object model)
        {
            foreach (var p in model.GetType().GetProperties().Where(p => p.CanWrite && p.GetIndexParameters().Length == 0))
            {
                var type = Nullable.GetUnderlyingType(p.PropertyType);
                if (type != null && type != typeof(DateTime) && !type.IsEnum && p.GetValue(model) == null) p.SetValue(model, Convert.ChangeType(0, type));
            }
        }
    }

    public class ActivityServiceSet
    {
        public UserServices UserService { get; } = new UserServices();
        public ActivityServices MarketActivityService { get; } = new ActivityServices();
        public ActivityRecords<SalesOpportunities> SalesOpportunitiesService { get; } = new ActivityRecords<SalesOpportunities>();
        public ActivityRecords<Customer> CustomerService { get; } = new ActivityRecords<Customer>();
        public ActivityRecords<DictionaryData> DictionaryService { get; } = new ActivityRecords<DictionaryData>();
        public ActivityRecords<Position> PositionService { get; } = new ActivityRecords<Position>();
        public ActivityRecords<MarketingCampaign> MarketingCampaignService { get; } = new ActivityRecords<MarketingCampaign>();
    }

    public class ActivityRecords<T> where T : Basic<long>
    {
        public T Get(long? id) { return new EntityBiz<T>().FindById(id); }

        /// <summary>The records whose members hold the given values.</summary>
        public IList<T> FindAll(SqlKV[] members)
        {
            var biz = new EntityBiz<T>();
            return members.Aggregate((IEnumerable<T>)biz.FindAll(), (rows, kv) => rows.Intersect(biz.FastFindWhere(kv.Key, kv.Value))).ToList();
        }

        public void ConveringSalesOpportunities(T model) { throw new NotSupportedException(); }

        public IEnumerable<KeyValuePair<long, string>> GetLowerOrSingleKeyCustomers(User user, List<long> power) { throw new NotSupportedException(); }

        /// <summary>The enabled entries of the dictionary whose code is dictType.</summary>
        public IList<DictionaryData> GetDictsbyDicttypeAndIds(string dictType, long[] userIds) { return Entries(dictType); }

        public IList<DictionaryData> GetDictsbyDicttypeAndIds(string dictType, MemberShip member, long viewId) { return Entries(dictType); }

        private static IList<DictionaryData> Entries(string code)
        {
            var biz = new EntityBiz<DictionaryData>();
            var types = biz.FindAll().Where(d => d.Code == code).Select(d => d.Id).ToList();
            return biz.FindAll().Where(d => d.Enable && (types.Contains(d.DictionaryId) || (d.ParentId.HasValue && types.Contains(d.ParentId.Value)))).ToList();
        }
    }

    /// <summary>The users a member may see for a right (null: no limit), the users of the groups below one.</summary>
    public class UserServices : ActivityRecords<User>
    {
        public List<long> GetUserPower(long userId, long viewId) { return MELVABEXSessionManager.Identity().GetAuthUsers(viewId); }

        public List<User> GetEmployeesofLeADERInAuthority(MemberShip member, List<long> power)
        {
            return new EntityBiz<User>().FindAll().Where(u => power == null || power.Contains(u.Id)).ToList();
        }

        public User FindDefault(long id) { return Get(id); }

        public List<User> SkipUsersInAuthority(List<long> power, User user)
        {
            return GetEmployeesofLeADERInAuthority(null, power).Where(u => u.Id != user.Id).ToList();
        }

        public List<User> GetChildUser(User user)
        {
            var groups = new EntityBiz<Group>().FindAll();
            var below = new List<long>();
            var next = user.Group == null ? new List<long>() : groups.Where(g => g.ParentId == user.Group.Id).Select(g => g.Id).ToList();
            while (next.Count > 0)
            {
                below.AddRange(next);
                next = groups.Where(g => g.ParentId.HasValue && next.Contains(g.ParentId.Value)).Select(g => g.Id).ToList();
            }
            return new EntityBiz<User>().FindAll().Where(u => u.Group != null && below.Contains(u.Group.Id)).ToList();
        }

        public IEnumerable<User> GetSubordinates(User user) { return GetChildUser(user); }

        public User FindByName(string name) { return new EntityBiz<User>().FindAll().FirstOrDefault(u => u.UserName == name); }
    }

    /// <summary>The activities: added as the member's (unpublished), replaced, published (state 1), deleted to the recycle bin, listed a page at a time.</summary>
    public class ActivityServices : ActivityRecords<MarketActivity>
    {
        public object AddTranslate(MemberShip member, MarketActivity model)
        {
            model.UserId = member.Current.Id;
            model.AddTime = DateTime.Now;
            new EntityBiz<MarketActivity>().SaveOrUpdate(model);
            return model.Id;
        }

        public object UpdateTranslate(MarketActivity model)
        {
            new EntityBiz<MarketActivity>().SaveOrUpdate(DataFacade.CurrentSession.Merge(model));
            return model.Id;
        }

        public object PublishMarketActivityTranslate(long id)
        {
            var activity = Get(id);
            activity.State = 1;
            new EntityBiz<MarketActivity>().SaveOrUpdate(activity);
            return id;
        }

        public object DeleteTranslate(long id)
        {
            new EntityBiz<MarketActivity>().Deletes(new[] { Get(id) });
            return id;
        }

        public List<MarketActivity> GetAllActivityList(UserRequest request) { return new EntityBiz<MarketActivity>().FindAll(); }

        public object FindAllByPageAndCondition(UserRequest request)
        {
            var all = GetAllActivityList(request);
            var rows = all.AsEnumerable();
            foreach (var c in request.Conditions)
            {
                var property = typeof(MarketActivity).GetProperty(c.Left);
                if (property == null || c.Op != BinaryBehavior.I) throw new NotSupportedException();
                var values = ((IEnumerable<object>)c.Right).Select(v => Convert.ToString(v)).ToList();
                rows = rows.Where(r => values.Contains(Convert.ToString(property.GetValue(r))));
            }
            var found = rows.OrderByDescending(r => r.Id).ToList();
            var page = found.Skip(request.iDisplayStart).Take(request.iDisplayLength > 0 ? request.iDisplayLength : found.Count).ToList();
            return new DataTablesPageQuery(page.AsQueryable(), all.Count, found.Count, request.iDisplayLength);
        }
    }
}
