// What OfficeController.ReportQueries (the ad-hoc report queries) calls: its search service over the query factory, the search's properties and result, and the helpers it names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
    public partial class OfficeController
    {
        private readonly ReportQueryModel model = new ReportQueryModel();
        private List<User> us;
        private readonly SearchService oService = new SearchService();
        private readonly SearchService processService = new SearchService();
        private readonly SysUserService m_sysUserService = new SysUserService();
        private readonly SearchService m_memShipService = new SearchService();

        private string GetQueryString(string name)
        {
            return Request.QueryString[name];
        }

        private long GetUserId()
        {
            return model.LoggedUserId;
        }

        private User GetLoginUser()
        {
            return MELVABEXSessionManager.Identity().Current;
        }

        private class UserEntry<T1, T2, T3, T4>
        {
            public T3 FullName { get; set; }
        }

        private class int1_int2_string_obj
        {
        }
    }

    public class ReportQueryModel
    {
        public long LoggedUserId { get { return MELVABEXSessionManager.Identity().Current.Id; } }
        public List<object> SendToList { get; } = new List<object>();
    }

    public enum SearchRange { Global, Local }

    public enum QueryArea { Default, IncludeDelFlagArea }

    public enum SearchTarget { User, Delete }

    public enum PersonState { sender, validDelete }

    public enum SearchDataAction { pv, queryDocument }

    public class SearchProp
    {
        private EventHandler<ParsePropEventArgs> parse;
        private readonly List<Func<object, bool>> conditions = new List<Func<object, bool>>();

        public SearchProp() : this(0, 0) { }

        public SearchProp(long userId, int kind)
        {
            Id = Guid.NewGuid().ToString("N");
        }

        public string Id { get; private set; }
        public SearchRange Range { get; set; }
        public List<long> RangeUsers { get; } = new List<long>();
        public bool IsPage { get; set; } = true;
        public List<Type> Entities { get; } = new List<Type>();
        public bool IgnoreEntityParse { get; set; }
        public object ControlResult { get; set; }
        public List<string> Ordering { get; } = new List<string> { "Id" };
        public List<string> OrderingAll { get; } = new List<string> { "Id" };
        public Func<object, bool> CustomerDataConditionCallback { get; set; }
        public Func<IQueryable, IQueryable> ExtraFilter { get; set; }
        public string WhereHql { get; set; }
        public QueryArea QueryArea { get; set; }

        public void AddParse(EventHandler<ParsePropEventArgs> handler) { parse += handler; }

        public void AddCondition(Func<object, bool> condition) { conditions.Add(condition); }

        public TValue? Unknown<TKey, TValue>(string name) where TValue : struct
        {
            var text = HttpContext.Current.Request[name];
            return string.IsNullOrEmpty(text) ? (TValue?)null : (TValue)Convert.ChangeType(text, typeof(TValue));
        }

        internal bool Matches(object record)
        {
            return conditions.All(c => c(record)) && (CustomerDataConditionCallback == null || CustomerDataConditionCallback(record));
        }

        internal void Parse(ParsePropEventArgs args)
        {
            if (parse != null) parse(this, args);
        }
    }

    public class ExtFilteringResult : JsonResult
    {
        public new dynamic Data { get; set; }
        public int Total { get; set; }

        public void Add(string key, JObject values)
        {
            var row = Data[key] as JObject;
            if (row == null) Data[key] = values; else row.Merge(values);
        }

        public override void ExecuteResult(ControllerContext context)
        {
            base.ExecuteResult(context);
            object data = Data;
            context.HttpContext.Response.ContentType = SysActionResult.CONTENTTYPE;
            context.HttpContext.Response.Write(new JObject(new JProperty(SysActionResult.RESULT, true), new JProperty(SysActionResult.CODE, ""), new JProperty(SysActionResult.MESSAGE, ""),
                new JProperty(SysActionResult.DATA, data == null ? "" : data as JToken ?? JToken.FromObject(data)), new JProperty("Total", Total)).ToString());
        }
    }

    public class SearchService
    {
        private static ICBCRMQueryFactory Factory { get { return MELVABEXAppContext.GetQueryFactory(); } }

        public ExtFilteringResult Search<T>(Controller controller, SearchProp prop) where T : Basic<long>
        {
            IEnumerable<T> records = prop.WhereHql != null ? HqlSearch<T>(prop.WhereHql) : Factory.Query<T>().ToList();
            if (prop.QueryArea != QueryArea.IncludeDelFlagArea) records = records.Where(x => !x.InRecycleBin);
            if (prop.Range == SearchRange.Local) records = records.Where(x => x.AddBy != null && prop.RangeUsers.Contains(x.AddBy.Id));
            IQueryable list = records.Where(x => prop.Matches(x)).ToList().AsQueryable();
            if (prop.ExtraFilter != null) list = prop.ExtraFilter(list);
            var all = list.Cast<T>().ToList();
            IEnumerable<T> ordered = all;
            foreach (var name in (prop.IsPage ? prop.Ordering : prop.OrderingAll).AsEnumerable().Reverse())
                ordered = ordered.OrderBy(x => ClassHelper.GetPropertyValue(x, name));
            var request = controller.Request;
            int start, limit;
            if (prop.IsPage && int.TryParse(request.Params["limit"], out limit))
                ordered = ordered.Skip(int.TryParse(request.Params["start"], out start) ? start : 0).Take(limit);
            var rows = new JObject();
            int i = 0;
            foreach (var record in ordered) rows.Add((i++).ToString(), Row(record, prop));
            return new ExtFilteringResult { Data = rows, Total = all.Count };
        }

        private static JObject Row(object record, SearchProp prop)
        {
            var row = new JObject();
            var type = NHibernate.NHibernateUtil.GetClass(record);
            var args = new ParsePropEventArgs(record, row, record, type.Name, null);
            prop.Parse(args);
            if (args.Handled || prop.IgnoreEntityParse) return row;
            foreach (var property in type.GetProperties())
            {
                var val = property.GetValue(record);
                args = new ParsePropEventArgs(record, row, val, property.Name, property);
                prop.Parse(args);
                if (args.Handled || row[property.Name] != null) continue;
                if (val == null || val is string || val.GetType().IsValueType) row[property.Name] = val == null ? null : JToken.FromObject(val);
                else if (val is Basic<long>) row[property.Name] = ((Basic<long>)val).Id;
            }
            return row;
        }

        public IList<T> HqlSearch<T>(string hql)
        {
            return Factory.NRepository.Find<T>(hql, new Dictionary<string, object>()).ToList();
        }

        public T SearchById<T>(long id) where T : Basic<long>
        {
            return new EntityBiz<T>().FindById(id);
        }

        public string GetUserName(long id)
        {
            var user = new EntityBiz<User>().FindById(id);
            return user == null ? null : user.UserName;
        }

        public SysActionResult SearchUEmail<T>(Controller controller, SearchTarget target, PersonState state = PersonState.sender)
        {
            throw new NotSupportedException();
        }

        public SysActionResult SearchDelEmail(Controller controller, SearchTarget target, PersonState ps)
        {
            throw new NotSupportedException();
        }
    }

    public class SysUserService
    {
        public IDisposable getUserContext()
        {
            throw new NotSupportedException();
        }

        public IEnumerable search<T>(SearchRange range, int start, int kind, long userId)
        {
            throw new NotSupportedException();
        }
    }

    public static class MemberShipHqlExtensions
    {
        public static string ToHQL(this MemberShip member, string hql, int kind)
        {
            throw new NotSupportedException();
        }
    }

    public class ExportExcel
    {
        public void DataToExecl<T>(IList<T> list, List<string> field, List<string> title, out string path, out string filename)
        {
            throw new NotSupportedException();
        }

        public void DataToWord<T>(IList<T> list, List<string> field, List<string> title, out string path, out string filename)
        {
            throw new NotSupportedException();
        }
    }

    public static class LogActionHelper<T>
    {
        public static void AddLog(T action, string detail)
        {
            LogHelper.ActionInfo(action.ToString(), detail);
        }
    }

    public class Lang
    {
        public static readonly Lang Instance = new Lang();

        public string All(string key)
        {
            return key;
        }
    }

    public static class ClassHelper
    {
        public static object GetPropertyValue(object source, string name)
        {
            if (source is KeyValuePair<string, JToken>) source = ((KeyValuePair<string, JToken>)source).Value;
            var json = source as JObject;
            if (json != null) { var token = json[name]; return token is JValue ? ((JValue)token).Value : token; }
            var property = source == null ? null : source.GetType().GetProperty(name);
            return property == null ? null : property.GetValue(source);
        }
    }

    public static class NameHelper<T>
    {
        public static string Name(Expression<Func<T, object>> member)
        {
            var body = member.Body is UnaryExpression ? ((UnaryExpression)member.Body).Operand : member.Body;
            return ((MemberExpression)body).Member.Name;
        }
    }
}

namespace MELVABEX.Service
{
    public static class Utils
    {
        public static void SearchDataDELG<T>(IEnumerable data, Action<T> action)
        {
            foreach (var item in data.OfType<T>()) action(item);
        }
    }
}
