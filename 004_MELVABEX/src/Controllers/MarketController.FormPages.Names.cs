// Written for MarketController.FormPages from its calls: the member, the page queries, the cached and read records, the pager and the grid data.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
    public partial class MarketController
    {
        private MemberShip CurrMbr { get { return MELVABEXSessionManager.Identity(); } }
        private MarketPages B { get { return new MarketPages(); } }
        private MarketRecords Db { get { return new MarketRecords(); } }

        /// <summary>The page's own property handlers, given to its records' JSON (ToJson(this)).</summary>
        internal event EventHandler<ParsePropEventArgs> PackAjaxJson;

        internal EventHandler<ParsePropEventArgs> PageHandlers { get { return PackAjaxJson; } }

        /// <summary>A page starts with no handlers of its own.</summary>
        private void SetCommJson() { PackAjaxJson = null; }

        /// <summary>A clue's grid fields: its id and level.</summary>
        private void Fill(JObject o, Customer c)
        {
            o["id"] = c.Id;
            o["customerLevel"] = c.StateGrade;
        }
    }

    public static class CreDiffLevels
    {
        /// <summary>No file gives the BD level's grade: none is one.</summary>
        public const long BD = -1;
    }

    public static class WebSiteContext
    {
        /// <summary>No file names the futures member: none is.</summary>
        public const long FuturesMember = 0;

        public static User CurrentLoginMember(object sender)
        {
            var member = MELVABEXSessionManager.Identity();
            return member == null ? null : member.Current;
        }
    }

    public static class SysCacheService
    {
        public static T 拿到One<T>(long? id) where T : Basic<long> { return new EntityBiz<T>().FindById(id); }
        public static List<T> 拿到All<T>() where T : Basic<long> { return new EntityBiz<T>().FindAll(); }
    }

    public static class DesEncrypt
    {
        /// <summary>No file gives the key a channel's security text is encrypted with: answers the program's error.</summary>
        public static string Decrypt(string text) { throw new NotSupportedException(); }
    }

    /// <summary>A record's JSON object through the result's handlers, or the page's (an empty one for no record).</summary>
    public static class MarketJson
    {
        public static dynamic ToJson(this Basic<long> entity, SysActionResult ret)
        {
            return entity == null ? new JObject() : ret.Represent(entity);
        }

        public static dynamic ToJson(this Basic<long> entity, MarketController page)
        {
            return ToJson(entity, new SysActionResult(entity, page.PageHandlers, null));
        }

        /// <summary>The grid's rows and total as the site's grids read them.</summary>
        public static object ToGridData(this HttpRequestBase request, IEnumerable<object> rows, int total)
        {
            return new { total = total, rows = rows.Select(Plain).ToList() };
        }

        private static object Plain(object token)
        {
            var o = token as JObject;
            if (o != null) return o.Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
            var a = token as JArray;
            if (a != null) return a.Select(Plain).ToList();
            var v = token as JValue;
            return v != null ? v.Value : token;
        }
    }

    /// <summary>The records read by type: all, those matching, one by id.</summary>
    public class MarketRecords
    {
        public List<T> FetchAll<T>() where T : Basic<long> { return new EntityBiz<T>().FindAll(); }
        public List<T> Fetch<T>(Expression<Func<T, bool>> predicate) where T : Basic<long> { return MELVABEXAppContext.GetQueryFactory().Query<T>().Where(x => x.InRecycleBin == false).Where(predicate).ToList(); }
        public T Read<T>(long id) where T : Basic<long> { return new EntityBiz<T>().FindById(id); }
    }

    /// <summary>A query's rows, listed.</summary>
    public class MarketRows
    {
        private readonly System.Collections.IList rows;
        public MarketRows(System.Collections.IList rows) { this.rows = rows; }
        public System.Collections.IList List() { return rows; }
        public List<T> List<T>() { return rows.Cast<T>().ToList(); }
    }

    public class MarketPages
    {
        public MarketPageQueries U { get { return new MarketPageQueries(); } }
    }

    /// <summary>The page queries: a record by id (none for id 0), a campaign's activities, the clues, paged.</summary>
    public class MarketPageQueries
    {
        private static MarketRows One<T>(long id) where T : Basic<long>
        {
            var one = new EntityBiz<T>().FindById(id);
            return new MarketRows(one == null ? new List<T>() : new List<T> { one });
        }

        private static MarketRows Page<T>(Brivenex.QDF.QueryProvider.Pager<T> pager, IEnumerable<T> rows) where T : Basic<long>
        {
            var list = pager.Sort(rows).ToList();
            pager.TotalCount = list.Count;
            return new MarketRows(list.Skip((Math.Max(pager.PageIndex, 1) - 1) * pager.PageSize).Take(pager.PageSize).ToList());
        }

        public MarketRows QueryMarketAddOrEdit(long id) { return One<Market>(id); }
        public MarketRows QueryMarketActivityAddOrEdit(long id) { return One<MarketingCampaign>(id); }
        public MarketRows QueryChannelAddOrEdit(long id) { return One<Channel>(id); }
        public MarketRows QueryMarketProbeProject(long id) { return One<MarketProbeProject>(id); }
        public MarketRows QueryMarketCompanyAddOrEdit(long id) { return One<CompetitorAnalysis>(id); }
        public MarketRows QueryMarketActivityDelta(long id) { return One<MarketingCampaign>(id); }
        public MarketRows QueryForMarkActivityGift(long id, long cid) { return One<MarketingCampaign>(id); }
        public MarketRows QueryMarketEvaluateAdvertisingAddOrEdit() { return new MarketRows(new EntityBiz<BrandEvaluate>().FindAll().Take(1).ToList()); }

        public MarketRows QueryPlanMarketActivity(Brivenex.QDF.QueryProvider.Pager<MarketActivity> pager, long campaignId, object filter)
        {
            return Page(pager, new EntityBiz<MarketActivity>().FindAll().Where(a => a.MarketingCampaignId == campaignId));
        }

        public MarketRows QueryRelativeToMarketActivity(Brivenex.QDF.QueryProvider.Pager<MarketingCampaign> pager, long campaignId, object filter)
        {
            var campaign = new EntityBiz<MarketingCampaign>().FindById(campaignId);
            return Page(pager, new EntityBiz<MarketingCampaign>().FindAll().Where(c => campaign != null && c.Id != campaignId && c.Category == campaign.Category));
        }

        public MarketRows QueryClues(Brivenex.QDF.QueryProvider.Pager<Customer> pager, object filter)
        {
            return Page(pager, new EntityBiz<Customer>().FindAll());
        }

        public List<CustomerWorker> GetCustomerWorker() { return new EntityBiz<CustomerWorker>().FindAll(); }
    }
    public static class MarketEnums
    {
        public static int ToInt(this Enum value) { return Convert.ToInt32(value); }
    }

    /// <summary>The query of a campaign activity's probe feedback.</summary>
    public class JQDFMarketActivityFeedback : models.QueryDef<MarketProbeFeedback> { }
}

namespace MELVABEX.Controllers.models
{
    public class QueryDef<T> where T : Basic<long> { }

    /// <summary>The records the market pages read: a filter, one record, a query over a definition; the member's edit and delete rights over a record.</summary>
    public static class R
    {
        public static Records D { get { return new Records(); } }
        public static Records E { get { return new Records(); } }

        /// <summary>The member may edit (delete) a record he added, or any as a super administrator.</summary>
        public static bool CanEdit(User user, User addBy = null)
        {
            var member = MELVABEXSessionManager.Identity();
            return addBy == null || (user != null && addBy.Id == user.Id) || (member != null && member.IsSuperAdmin);
        }

        public static bool CanDel(User user, User addBy = null) { return CanEdit(user, addBy); }
    }

    public class Records
    {
        public Filter<T> CreateFilter<T>() where T : Basic<long> { return new Filter<T>(); }
        public T 拿到One<T>(long? id) where T : Basic<long> { return new EntityBiz<T>().FindById(id); }
        public Qdf 创建QDF() { return new Qdf(); }
        public EmailContent GetEmailContenById(long id) { return new EntityBiz<EmailContent>().FindById(id); }

        /// <summary>No file gives how a campaign's performance is scored: answers the program's error.</summary>
        public Tuple<object, object> 显示营销活动绩效评分(long id) { throw new NotSupportedException(); }

        /// <summary>No file names the probe of a campaign category: answers the program's error.</summary>
        public string GetMarketProbe(long? category) { throw new NotSupportedException(); }

        /// <summary>Creates a bulk email of the given state, author and subject; its id comes back.</summary>
        public MarketCallResult 群发邮件(object p)
        {
            Func<string, object> value = name => p.GetType().GetProperty(name).GetValue(p);
            var mail = new EmailContent { Subject = (string)value("subject"), Status = (int)value("status"), AddBy = new EntityBiz<User>().FindById((long)value("author")), AddTime = DateTime.Now };
            new EntityBiz<EmailContent>().SaveOrUpdate(mail);
            return new MarketCallResult { PassiveObject = mail.Id };
        }
    }

    public class MarketCallResult
    {
        public object PassiveObject { get; set; }
    }

    /// <summary>T's records outside the recycle bin whose property holds the value (a record's id for a linked record).</summary>
    public class Filter<T> where T : Basic<long>
    {
        private readonly List<Func<T, bool>> tests = new List<Func<T, bool>>();

        public Filter<T> SetFilter(Expression<Func<T, object>> property, object value)
        {
            var get = property.Compile();
            tests.Add(x => { var v = get(x); var b = v as Basic<long>; return b != null ? Equals(b.Id, value) : Equals(v, value); });
            return this;
        }

        public List<TE> List<TE>() { return new EntityBiz<T>().FindAll().Where(x => tests.All(t => t(x))).Cast<TE>().ToList(); }
    }

    public class Qdf
    {
        public Query<T> From<T>(QueryDef<T> definition) where T : Basic<long> { return new Query<T>(); }
    }

    /// <summary>T's records outside the recycle bin, filtered and ordered.</summary>
    public class Query<T> where T : Basic<long>
    {
        private IEnumerable<T> rows = new EntityBiz<T>().FindAll();

        public Query<T> Where(Func<T, bool> predicate) { rows = rows.Where(predicate); return this; }
        public Query<T> OrderBy(Func<T, object> key, bool asc) { rows = asc ? rows.OrderBy(key) : rows.OrderByDescending(key); return this; }
        public List<TE> List<TE>() { return rows.Cast<TE>().ToList(); }
    }
}

namespace MELVABEX.Controllers.models.Enum
{
    /// <summary>A bulk email's state: not sent.</summary>
    public enum EmailContentStatusType { 未发送 }
}

namespace MELVABEX.Models.Enum
{
    /// <summary>Where an effect is shown: the LED screen or WeChat.</summary>
    public enum 效果终端 { Led, 微信 }
}

namespace Brivenex.QDF.QueryProvider
{
    /// <summary>A page of T's records: its index, size, total and orders.</summary>
    public class Pager<T>
    {
        public Pager(int totalCount) { TotalCount = totalCount; PageSize = 20; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public int TotalCount { get; set; }
        public List<Tuple<Func<T, object>, bool>> Sorts { get; } = new List<Tuple<Func<T, object>, bool>>();

        public void OrderBy(Expression<Func<T, object>> key, bool asc) { Sorts.Add(Tuple.Create(key.Compile(), asc)); }

        public void OrderBy(string name, bool asc)
        {
            var prop = typeof(T).GetProperty(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);
            if (prop != null) Sorts.Add(Tuple.Create<Func<T, object>, bool>(x => prop.GetValue(x), asc));
        }

        public IEnumerable<T> Sort(IEnumerable<T> rows)
        {
            foreach (var s in Enumerable.Reverse(Sorts))
                rows = s.Item2 ? rows.OrderBy(s.Item1) : rows.OrderByDescending(s.Item1);
            return rows;
        }
    }
}
