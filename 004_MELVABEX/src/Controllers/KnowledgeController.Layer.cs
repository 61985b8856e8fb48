// The data layer KnowledgeController.HomeAndNodes is written against, over the request's NHibernate session: a disposable repository, its searcher, its results and the names the piece reads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Hosting;
using System.Web.Mvc;
using System.Xml.Linq;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Models.Exceptions;
using MELVABEX.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NHibernate;
using NHibernate.Linq;

namespace Brivenex.QDF
{
    public interface IRepository : IDisposable
    {
        RepositoryUser User { get; }
        IQueryable<T> Set<T>();
        IQueryable<T> Set<T>(ISearcher<T> searcher);
        IQueryable<T> Set<T>(Expression<Func<T, bool>> predicate, int page = 0, int? limit = null);
        IList<T> Set<T>(SqlQuery query);
        T Id<T>(long id);
        Lazy<T> Get<T>(long id);
        void SaveOrUpdate<T>(T entity);
        void Delete<T>(long id);
        void Delete<T>(IEnumerable<long> ids);
        void Delete<T>(IEnumerable<T> entities);
    }

    /// <summary>The member a repository works for.</summary>
    public class RepositoryUser
    {
        public RepositoryUser(MemberShip identity) { Identity = identity; }
        public MemberShip Identity { get; private set; }
    }

    /// <summary>The request's session as a unit of work: its changes are flushed when it is disposed.</summary>
    public class Repository : IRepository
    {
        private readonly ISession session = DataFacade.CurrentSession;

        public Repository() : this(MELVABEXSessionManager.Identity()) { }
        public Repository(MemberShip identity) { User = new RepositoryUser(identity); }

        public RepositoryUser User { get; private set; }
        public IQueryable<T> Set<T>() { return session.Query<T>(); }
        public IQueryable<T> Set<T>(ISearcher<T> searcher) { return searcher.Query; }

        public IQueryable<T> Set<T>(Expression<Func<T, bool>> predicate, int page = 0, int? limit = null)
        {
            var query = Set<T>().Where(predicate);
            return limit.HasValue ? query.Skip(page * limit.Value).Take(limit.Value) : query;
        }

        /// <summary>The rows of the query's SQL as T, its conditions' values bound to their positional parameters in order.</summary>
        public IList<T> Set<T>(SqlQuery query)
        {
            var conditions = query.Conditions.Cast<Condition>().ToList();
            var sql = "select " + query.Columns + " from " + query.Table + (conditions.Any() ? " where " + string.Join(" and ", conditions.Select(c => c.Where)) : "");
            var sqlQuery = session.CreateSQLQuery(sql).AddEntity(typeof(T));
            var values = conditions.SelectMany(c => c.Values).ToList();
            for (var i = 0; i < values.Count; i++) sqlQuery.SetParameter(i, values[i]);
            if (query.Limit > 0) sqlQuery.SetFirstResult(query.Page * query.Limit).SetMaxResults(query.Limit);
            return sqlQuery.List<T>();
        }

        public T Id<T>(long id) { return session.Get<T>(id); }
        public Lazy<T> Get<T>(long id) { return new Lazy<T>(() => Id<T>(id)); }
        public void SaveOrUpdate<T>(T entity) { session.SaveOrUpdate(entity); }

        public void Delete<T>(long id)
        {
            var entity = Id<T>(id);
            if (entity != null) session.Delete(entity);
        }

        public void Delete<T>(IEnumerable<long> ids) { foreach (var id in ids.ToList()) Delete<T>(id); }
        public void Delete<T>(IEnumerable<T> entities) { foreach (var entity in entities.ToList()) session.Delete(entity); }
        public void Dispose() { session.Flush(); }
    }

    /// <summary>A query built up by conditions and a sort by property name.</summary>
    public interface ISearcher<T>
    {
        IQueryable<T> Query { get; }
        ISearcher<T> Sorter { get; }
        ISearcher<T> Where(Expression<Func<T, bool>> predicate);
        ISearcher<T> OrderBy(string property);
        ISearcher<T> OrderByDescending(string property);
    }

    public class Searcher<T> : ISearcher<T>
    {
        public Searcher(IQueryable<T> query) { Query = query; }
        public IQueryable<T> Query { get; private set; }
        public ISearcher<T> Sorter { get { return this; } }

        public ISearcher<T> Where(Expression<Func<T, bool>> predicate)
        {
            Query = Query.Where(predicate);
            return this;
        }

        public ISearcher<T> OrderBy(string property) { return Sort("OrderBy", property); }
        public ISearcher<T> OrderByDescending(string property) { return Sort("OrderByDescending", property); }

        private ISearcher<T> Sort(string method, string property)
        {
            var item = Expression.Parameter(typeof(T), "item");
            var key = Expression.Property(item, property);
            Query = Query.Provider.CreateQuery<T>(Expression.Call(typeof(Queryable), method, new[] { typeof(T), key.Type }, Query.Expression, Expression.Quote(Expression.Lambda(key, item))));
            return this;
        }
    }

    /// <summary>Plain SQL over one table: its columns, its conditions and one page (none when the limit is 0).</summary>
    public class SqlQuery
    {
        public SqlQuery(string columns, string table, int page, int limit, ArrayList conditions)
        {
            Columns = columns;
            Table = table;
            Page = page;
            Limit = limit;
            Conditions = conditions;
        }

        public string Columns { get; private set; }
        public string Table { get; private set; }
        public int Page { get; private set; }
        public int Limit { get; private set; }
        public ArrayList Conditions { get; private set; }
    }

    /// <summary>A SQL condition with the values of its positional parameters.</summary>
    public class Condition
    {
        public Condition(string where, params object[] values)
        {
            Where = where;
            Values = values;
        }

        public string Where { get; private set; }
        public object[] Values { get; private set; }
    }

    public enum EntityStatus
    {
        Normal,
        Good
    }

    /// <summary>Runs work for the current member at once.</summary>
    public class Task
    {
        public void Immediate(Action<RepositoryUser> work)
        {
            work(new RepositoryUser(MELVABEXSessionManager.Identity()));
        }
    }

    public static class Filters
    {
        public static class Upload
        {
            /// <summary>Saves an uploaded file's record with its state.</summary>
            public static void Save(KnowledgeFileInfo file, string folder, EntityStatus status, IRepository repo)
            {
                file.Status = status;
                repo.SaveOrUpdate(file);
            }
        }
    }

    /// <summary>An uploaded file's name and content.</summary>
    public class FileReadStream
    {
        public string FileName { get; set; }
        public Stream FileStream { get; set; }
    }

    /// <summary>An XML list of nodes.</summary>
    public class Xml : XElement
    {
        public Xml() : base("Xml") { }
    }

    public class Ids : List<string>
    {
        public string Join() { return string.Join(",", this); }
    }

    public static class Knowledge
    {
        public static KnowledgeCategory Category(long id, IRepository repo) { return repo.Id<KnowledgeCategory>(id); }

        public static IList<KnowledgeCategory> Children(KnowledgeCategory category, IRepository repo)
        {
            return repo.Set<KnowledgeCategory>().Where(c => c.ParentId == category.Id).ToList();
        }
    }

    /// <summary>The rights of the knowledge index (chosen: the knowledge-category add and edit rights of KnowledgeController.Categories).</summary>
    public static class PublicInfo
    {
        public const long KnowledgeIndex = 8020002L;
        public const long KnowledgeManage = 8020003L;
    }

    public static class Config
    {
        /// <summary>The knowledge base's files folder under the web root.</summary>
        public const string KnowledgeFile = "~/KnowledgeFile/";
        public static string VirtualPath { get { return VirtualPathUtility.AppendTrailingSlash(HttpRuntime.AppDomainAppVirtualPath ?? "/"); } }
    }

    /// <summary>The field and attribute names of KnowledgeController.HomeAndNodes's answers.</summary>
    public static class PropName
    {
        public const string Id = "Id", Name = "Name", Ids = "Ids", Type = "Type", UserType = "UserType", ParentId = "ParentId", Value = "Value", State = "State", Node = "Node";
        public const string Posts = "Posts", Post = "Post", Group = "Group", Create = "Create", CreateCategory = "CreateCategory", Edit = "Edit", Delete = "Delete", Authorize = "Authorize", Format = "Format";
        public const string UserName = "UserName", PostName = "PostName", GroupName = "GroupName", KnowledgeCategory = "KnowledgeCategory", Data = "Data", Xml = "Xml", UserOrPost = "UserOrPost";
        public const string FileName = "FileName", FormattedSize = "FormattedSize", ReadOnly = "ReadOnly", Domclass = "DOM_CLASS", SortOrder = "SortOrder", SortName = "SortName";
        public const string FileInfo = "FileInfo", Views = "Views", ExpertName = "ExpertName", Comments = "Comments";
    }

    /// <summary>Answers writing a SysActionResult (its Data the list of the answer's parts), an object as JSON, or a knowledge-base file.</summary>
    public class SerializeActionResult : ActionResult
    {
        public SerializeActionResult() : this(new SysActionResult()) { }

        public SerializeActionResult(SysActionResult ret)
        {
            ret.Result = true;
            Ret = ret;
        }

        public SysActionResult Ret { get; private set; }
        public IList<object> Datas { get { return Ret.Datas(); } }
        public override void ExecuteResult(ControllerContext context) { Ret.ExecuteResult(context); }
    }

    public class ParseActionResult : SerializeActionResult
    {
        public ParseActionResult() { }
        public ParseActionResult(SysActionResult ret) : base(ret) { }

        /// <summary>The answer's data is what the handler writes into it.</summary>
        public ParseActionResult(Action<ParseEntityEventArgs> parse)
        {
            var args = new ParseEntityEventArgs(null, new JObject(), "", null);
            parse(args);
            Ret.Data = args.JObject.ToObject<Dictionary<string, object>>();
        }
    }

    public class XmlActionResult : SerializeActionResult
    {
    }

    public class SuccessResult : SerializeActionResult
    {
    }

    public class JsonActionResult : ActionResult
    {
        private readonly JToken json;

        public JsonActionResult(JToken json) { this.json = json; }

        public override void ExecuteResult(ControllerContext context)
        {
            context.HttpContext.Response.ContentType = SysActionResult.CONTENTTYPE;
            context.HttpContext.Response.Write(json.ToString(Formatting.None));
        }
    }

    public class FileActionResult : ActionResult
    {
        private readonly string folder, id;
        private readonly bool read;

        public FileActionResult(string folder, string id, bool read)
        {
            this.folder = folder;
            this.id = id;
            this.read = read;
        }

        /// <summary>Sends the file's stored content, to be saved under its uploaded name unless it is to be read in place.</summary>
        public override void ExecuteResult(ControllerContext context)
        {
            var info = DataFacade.CurrentSession.Get<KnowledgeFileInfo>(long.Parse(id));
            new FilePathResult(HostingEnvironment.MapPath(folder + info.Name), MimeMapping.GetMimeMapping(info.OriginalName)) { FileDownloadName = read ? "" : info.OriginalName }.ExecuteResult(context);
        }
    }

    public static class RepositoryExtensions
    {
        /// <summary>A result's Data as the list of its parts.</summary>
        public static IList<object> Datas(this SysActionResult ret)
        {
            if (!(ret.Data is List<object>)) ret.Data = new List<object>();
            return (List<object>)ret.Data;
        }

        /// <summary>An id as the member's pages give it (the record's id as text); 0 when it is none.</summary>
        public static long ToLong(this string val, MemberShip identity)
        {
            long id;
            long.TryParse(val, out id);
            return id;
        }

        public static string GlobalFileInfo(this KnowledgeFileInfo info, MemberShip identity) { return info.Id.ToString(); }

        /// <summary>The answer to a record that isn't there.</summary>
        public static void Throw<T>(this T entity, MemberShip identity) { throw new MELVABEXException(); }

        public static IEnumerable<T> Future<T>(this IQueryable<T> query) { return query.ToFuture(); }

        public static ISearcher<T> BeginSearch<T>(this IQueryable<T> query) { return new Searcher<T>(query); }

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items.ToList()) action(item);
        }

        public static FileReadStream GetStream(this HttpPostedFileBase file) { return new FileReadStream { FileName = file.FileName, FileStream = file.InputStream }; }

        /// <summary>The file's kind by its extension (the page's class and icon name).</summary>
        public static string GetFileClassName(this string name) { return Path.GetExtension(name).TrimStart('.').ToLowerInvariant(); }
        public static string GetImageName(this string name) { return GetFileClassName(name); }
        public static string GetRecommendIcon(this string name, EntityStatus status) { return status == EntityStatus.Good ? GetFileClassName(name) : ""; }

        /// <summary>Deletes the record after its children, and theirs.</summary>
        public static void Delete<T>(this T entity, Func<T, IEnumerable<T>> children, IRepository repo)
        {
            foreach (var child in children(entity).ToList()) child.Delete(children, repo);
            repo.Delete<T>(new[] { entity });
        }

        public static List<T> Set<T>(this Controller controller, Expression<Func<T, bool>> predicate) { return DataFacade.CurrentSession.Query<T>().Where(predicate).ToList(); }
        public static T Entity<T>(this Controller controller, Expression<Func<T, bool>> predicate) { return DataFacade.CurrentSession.Query<T>().FirstOrDefault(predicate); }

        public static void Delete<T>(this Controller controller, Expression<Func<T, bool>> predicate)
        {
            foreach (var entity in controller.Set(predicate)) DataFacade.CurrentSession.Delete(entity);
            DataFacade.CurrentSession.Flush();
        }

        public static void SaveChange<T>(this Controller controller) { DataFacade.CurrentSession.Flush(); }

        /// <summary>The file's record as the page shows it.</summary>
        public static JArray Knowledge(this Controller controller, KnowledgeFileInfo info)
        {
            return new JArray(new JObject(new JProperty(PropName.Id, info.Id), new JProperty(PropName.Name, info.OriginalName), new JProperty(PropName.FormattedSize, info.FormattedSize),
                new JProperty("Creator", info.Creator), new JProperty("UploadTime", info.UploadTime), new JProperty("AccessCount", info.AccessCount)));
        }

        public static User CurrentDbUser(this MemberShip member, IRepository repo) { return repo.Id<User>(member.Current.Id); }

        /// <summary>The first record of the ids.</summary>
        public static T GetMembershipObject<T>(this MemberShip member, List<long> ids) where T : class
        {
            return ids.Select(id => DataFacade.CurrentSession.Get<T>(id)).FirstOrDefault(e => e != null);
        }

        /// <summary>The record of the id and those below it (by ParentId, or by Parent), parents first.</summary>
        public static IEnumerable<T> Tree<T>(this MemberShip member, long id, IRepository repo) where T : Basic<long>
        {
            var parentId = typeof(T).GetProperty("ParentId");
            var parent = typeof(T).GetProperty("Parent");
            Func<T, long?> parentOf = item => parentId != null ? (long?)parentId.GetValue(item) : ((Basic<long>)parent.GetValue(item))?.Id;
            var all = repo.Set<T>().ToList();
            var tree = all.Where(item => item.Id == id).ToList();
            for (var i = 0; i < tree.Count; i++) tree.AddRange(all.Where(item => parentOf(item) == tree[i].Id && !tree.Contains(item)));
            return tree;
        }
    }
}

namespace MELVABEX.Controllers
{
    using Brivenex.QDF;

    public partial class KnowledgeController
    {
        private MemberShip curr { get { return memberShip; } }

        /// <summary>The knowledge categories as an XML list (each node's id, name and parent).</summary>
        private XmlActionResult Xml()
        {
            var xml = new Xml();
            foreach (var category in DataFacade.CurrentSession.Query<KnowledgeCategory>().Where(c => c.Deleted != true).ToList())
                xml.Add(new XElement(PropName.Node, new XAttribute(PropName.Id, category.Id), new XAttribute(PropName.Value, category.Name ?? ""), new XAttribute(PropName.ParentId, category.ParentId ?? 0)));
            var ret = new XmlActionResult();
            ret.Datas.Add(JsonConvert.SerializeXNode(xml));
            return ret;
        }

        /// <summary>The index page's data, of a form no file gives: not written.</summary>
        private object IndexPropJson(IRepository repo, List<long> postIds, Func<Post, bool> isLeaf, Func<Post, bool> include)
        {
            throw new NotSupportedException();
        }
    }
}
