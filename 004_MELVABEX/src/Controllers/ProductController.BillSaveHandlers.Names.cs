// The query delegator, export helpers and small types ProductController.BillSaveHandlers's handlers call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using Brivenex.QDF.IDAL;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using NHibernate;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Spring.Context;

namespace MELVABEX.Controllers
{
    public partial class ProductController
    {
        private SessionInfo GetSession() { return new SessionInfo(); }
    }

    /// <summary>The request's query factory with its delegator (the product pieces' `factory`).</summary>
    public class ProductQueryFactory : ICBCRMQueryFactory
    {
        private readonly ICBCRMQueryFactory inner;
        public ProductQueryFactory(ICBCRMQueryFactory inner) { this.inner = inner; }
        public QueryDelegator Delegator { get { return new QueryDelegator(inner.NRepository); } }
        public IQueryable<TEntity> Create<TEntity>(bool enableDyQuery = false, DataAuthAdapterMetaData authAdapterMetaData = null) { return inner.Create<TEntity>(enableDyQuery, authAdapterMetaData); }
        public IQueryable<TEntity> Query<TEntity>(bool enableDyQuery = false, DataAuthAdapterMetaData authAdapterMetaData = null) { return inner.Query<TEntity>(enableDyQuery, authAdapterMetaData); }
        public ControllerContext ControllerContext { get { return inner.ControllerContext; } set { inner.ControllerContext = value; } }
        public ITranRepository Repository { get { return inner.Repository; } set { inner.Repository = value; } }
        public IRepository NRepository { get { return inner.NRepository; } set { inner.NRepository = value; } }
        public MemberShip MemberShip { get { return inner.MemberShip; } set { inner.MemberShip = value; } }
        public IApplicationContext App { get { return inner.App; } set { inner.App = value; } }
    }

    /// <summary>Reads and writes records on the repository's session, in one transaction committed when disposed.</summary>
    public class QueryDelegator
    {
        private readonly IRepository repository;
        public QueryDelegator(IRepository repository) { this.repository = repository; }
        private ISession Session { get { return ((Repository)repository).SessionFactory.GetCurrentSession(); } }
        public DelegatorTransaction BeginTransaction() { return new DelegatorTransaction(Session); }
        public T GetOne<T>(object id) { return (T)repository.FindById(typeof(T), id); }
        public void Save(object entity) { repository.Save(entity); }
        public void Update(object entity) { repository.Update(entity); }
        public HqlStatement<T> Hql<T>(string hql) { return new HqlStatement<T>(repository, hql); }
    }

    public class DelegatorTransaction : IDisposable
    {
        private readonly ISession session;
        private readonly ITransaction own;
        public DelegatorTransaction(ISession session)
        {
            this.session = session;
            if (!session.Transaction.IsActive) own = session.BeginTransaction();
        }
        public ISession GetLastSession() { return session; }
        public void Dispose()
        {
            if (own == null) return;
            if (own.IsActive) own.Commit();
            own.Dispose();
        }
    }

    public class HqlStatement<T>
    {
        private readonly IRepository repository;
        private readonly string hql;
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public HqlStatement(IRepository repository, string hql) { this.repository = repository; this.hql = hql; }
        public HqlStatement<T> NamedParameter(string name, object value) { parameters[name] = value; return this; }
        public List<T> List() { return repository.Find<T>(hql, parameters).ToList(); }
        public T One() { return List().FirstOrDefault(); }
    }

    /// <summary>The session a query runs for; no handler reads anything of it.</summary>
    public class SessionInfo { }

    public interface IHqlFilter { }

    public static class NhibernateHelper
    {
        public static List<T> Query<T>(ISession session, string hql, IHqlFilter[] filters, SessionInfo info)
        {
            return session.CreateQuery(hql).List<T>().ToList();
        }
    }

    /// <summary>Names of the members the handlers resolve.</summary>
    public static class PropIndex
    {
        public const string Maker = "Maker";
        public const string StorageID = "StorageID";
        public const string COID = "COID";
        public const string MakerIDName = "MakerIDName";
        public const string Auditor = "Auditor";
    }

    /// <summary>A shown row of four joined records.</summary>
    public class JoinedRow<TX, TY, TZ, TW>
    {
        public TX x;
    }

    public interface IDataSource
    {
        IEnumerable Source { get; }
    }

    public class AnyShowDataSource : IDataSource
    {
        public IEnumerable Source { get; set; }
    }

    public static class TwoSixOh
    {
        /// <summary>The number in base 26, written with the letters A–Z (1 is A, 26 Z, 27 AA).</summary>
        public static string of(int number)
        {
            var text = "";
            for (; number > 0; number = (number - 1) / 26)
                text = (char)('A' + (number - 1) % 26) + text;
            return text;
        }
    }

    public static class PublicHelper
    {
        public static HSSFWorkbook DefaultWorkbook { get { return workbook ?? (workbook = new HSSFWorkbook()); } }
        [ThreadStatic] private static HSSFWorkbook workbook;

        /// <summary>For the named members holding a record, writes the record's members as "member" + left + "name" beside the row.</summary>
        public static EventHandler<ParsePropEventArgs> ObjResolver_AddLeft(string left, params string[] props)
        {
            return (sender, args) =>
            {
                if (args.Handled || args.Val == null || !props.Contains(args.PropName)) return;
                foreach (var p in args.Val.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0 && (p.PropertyType.IsValueType || p.PropertyType == typeof(string))))
                    args.JObject[args.PropName + left + p.Name] = Convert.ToString(p.GetValue(args.Val, null));
                args.Handled = true;
            };
        }

        /// <summary>The records of T written to the response as an Excel sheet, in the given columns (all when none), each cell through the handler.</summary>
        public static void OutQueryExcel<T>(DelegatorTransaction tran, string fileName, bool traversal, EventHandler<ParsePropEventArgs> onProp, Array head = null)
        {
            var rows = Rows(tran.GetLastSession().CreateQuery("from " + typeof(T).Name).List<T>(), onProp);
            var columns = head == null ? rows.SelectMany(r => r.Properties().Select(p => p.Name)).Distinct().ToArray() : head.Cast<string>().ToArray();
            var wb = new HSSFWorkbook();
            var sheet = wb.CreateSheet(fileName);
            var header = sheet.CreateRow(0);
            for (int c = 0; c < columns.Length; c++) header.CreateCell(c).SetCellValue(columns[c]);
            for (int r = 0; r < rows.Count; r++)
            {
                var row = sheet.CreateRow(r + 1);
                for (int c = 0; c < columns.Length; c++) row.CreateCell(c).SetCellValue(Convert.ToString(rows[r][columns[c]]));
            }
            var stream = new System.IO.MemoryStream();
            wb.Write(stream);
            Send(fileName + ".xls", "application/vnd.ms-excel", stream.ToArray());
        }

        internal static List<Newtonsoft.Json.Linq.JObject> Rows(IEnumerable records, EventHandler<ParsePropEventArgs> onProp)
        {
            var ret = new SysActionResult();
            if (onProp != null) ret.OnParseProp += onProp;
            return records.Cast<object>().Select(ret.Represent).ToList();
        }

        internal static void Send(string fileName, string contentType, byte[] bytes)
        {
            var response = HttpContext.Current.Response;
            response.ContentType = contentType;
            response.AddHeader("Content-Disposition", "attachment; filename=" + HttpUtility.UrlEncode(fileName));
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }

    public static class MELVABEXHelper
    {
        /// <summary>The data source's rows written to the response as CSV, in the given columns, each cell through the handler.</summary>
        public static void PublicHelper_Csv(DelegatorTransaction tran, IDataSource source, Array head, bool traversal, EventHandler<ParsePropEventArgs> onProp, string fileName)
        {
            var columns = head.Cast<string>().ToArray();
            var text = new StringBuilder(string.Join(",", columns)).AppendLine();
            foreach (var row in PublicHelper.Rows(source.Source, onProp))
                text.AppendLine(string.Join(",", columns.Select(c => "\"" + Convert.ToString(row[c]).Replace("\"", "\"\"") + "\"")));
            PublicHelper.Send(fileName + ".csv", "text/csv", Encoding.UTF8.GetBytes(text.ToString()));
        }
    }
}
