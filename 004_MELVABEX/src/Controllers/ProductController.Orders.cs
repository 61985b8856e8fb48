using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using Brivenex.QDF.IDAL;
using Brivenex.QDF.LinqToHqlProvider;
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using MELVABEX.Utils;
using NPOI.SS.UserModel;

namespace MELVABEX.Controllers
{
    /// <summary>The order pages' names `.PurchaseOrders` reads that no piece held: its factory, storages, a new order number and a line's amount.</summary>
    public partial class ProductController
    {
        private ICBCRMQueryFactory Factory { get { return factory; } }

        private void InitStorages(PurchaseOrder model)
        {
            ViewBag.Storages = factory.Create<Storage>(false).Where(s => s.InRecycleBin == false).ToList();
        }

        private string GetNewNo(DateTime date)
        {
            return BillPrefix.po.ToString() + date.ToString("yyyyMMdd") + GetBillNo(factory, BillPrefix.po.ToString(), "PurchaseOrder").ToString("0000");
        }

        private static void CalcProCount(PurchaseOrderProducts line)
        {
            line.Money = line.Number * (line.Price ?? 0);
        }
    }

    public enum StateEnum
    {
        Init = 0
    }

    public class ViewModels
    {
        public string keyword { get; set; }
        public string sortOrders { get; set; }
        public ViewModelCondition condition { get; set; } = new ViewModelCondition();
    }

    public class ViewModelCondition
    {
        public long clientId { get; set; }
    }

    public class DataGridJson<T>
    {
        public int page { get; set; } = 1;
        public int pageSize { get; set; } = 20;
    }

    public class Products
    {
        public enum Invoicing { None = 0, Invoiced = 1 }
        public enum Receivables { None = 0, Part = 1, All = 2 }
        public enum Prudction { None = 0, Producing = 1, Produced = 2 }
        public enum SignFor { None = 0, Part = 1, All = 2 }
    }

    public class PurchaseReceipt
    {
    }

    public class PurchaseOutStorage
    {
    }

    public class DataGridExportHeaderInfo
    {
        public string PropName { get; set; }
        public string PropText { get; set; }
        public bool isTitle { get; set; }
    }

    public class DataExportHelper
    {
        private readonly ExcelResult result = new ExcelResult { FileName = "export.xls" };
        private readonly List<string> sheetModels = new List<string>();

        public DataExportHelper(HttpServerUtilityBase server)
        {
        }

        public Action<string> CreateSheetModel { get; set; }
        public Action<ISheet, bool, IRow, object, int> AddCustomHandler { get; set; }
        public string DynamicSheetsHeaderTitle { get; set; }
        public string[][] DataSourceList { get; set; }
        public List<DataGridExportHeaderInfo> Result2ExportModels { get; } = new List<DataGridExportHeaderInfo>();
        public IDictionary<string, string> DataSource { get; } = new Dictionary<string, string>();
        public ISheet TitleSheet { get; private set; }
        public DataExportHelper XLSX { get { return this; } }

        public void AddSheetModels(string name)
        {
            sheetModels.Add(name);
        }

        public void AddSheetExportModels(DataGridExportHeaderInfo model)
        {
            Result2ExportModels.Add(model);
        }

        public void SetSheetName(string name, string headerTitle)
        {
            var sheet = result.GetNPOIWorkbook().CreateSheet(name);
            sheet.CreateRow(0).CreateCell(0).SetCellValue(headerTitle ?? "");
            TitleSheet = TitleSheet ?? sheet;
        }

        public void Create()
        {
            sheetModels.ForEach(name => CreateSheetModel(name));
        }

        public void CreateDynamicRow<T>(ISheet sheet, Action<IRow, T> fill, IEnumerable<T> models)
        {
            foreach (var model in models ?? new T[0])
            {
                var row = sheet.CreateRow(sheet.LastRowNum + 1);
                fill(row, model);
                AddCustomHandler?.Invoke(sheet, false, row, model, row.RowNum + 1);
            }
        }

        public ActionResult Export()
        {
            return result;
        }
    }

    public class UploadedFile
    {
        private readonly HttpPostedFileBase file;

        public UploadedFile(HttpPostedFileBase file)
        {
            this.file = file;
            FileName = file.FileName;
        }

        public string FileName { get; private set; }
        public string ContentType { get { return file.ContentType; } }

        public bool IsValid()
        {
            return file.ContentLength > 0 && !string.IsNullOrEmpty(FileName);
        }

        public void FileNameForceToLower()
        {
            FileName = FileName.ToLowerInvariant();
        }

        public string SaveAs(string folder, string root)
        {
            var path = root + folder + "/" + System.IO.Path.GetFileName(FileName);
            var local = HttpContext.Current.Server.MapPath(path);
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(local));
            file.SaveAs(local);
            return path;
        }
    }

    public static class Uploader
    {
        public static UploadedFile[] GetUploads(HttpRequestBase request)
        {
            return Enumerable.Range(0, request.Files.Count).Select(i => new UploadedFile(request.Files[i])).ToArray();
        }
    }

    public static class OrderQueries
    {
        public static T Load<T>(this IRepository repository, long id)
        {
            return (T)repository.FindById(typeof(T), id);
        }

        public static T QueryOne<T>(this IRepository repository, Expression<Func<T, bool>> predicate)
        {
            return repository.Queryable<T>().FirstOrDefault(predicate);
        }

        public static List<T> Query<T>(this IRepository repository, Expression<Func<T, bool>> predicate)
        {
            return repository.Queryable<T>().Where(predicate).ToList();
        }

        public static IQueryable<T> Query<T>(this IRepository repository)
        {
            return repository.Queryable<T>();
        }

        public static SysActionResult Save(this ITranRepository repository, PurchaseOrder model, Hashtable btItems)
        {
            repository.Save(model, null, "");
            repository.SubmitChange();
            return SaveLines(repository, model, btItems);
        }

        public static SysActionResult Update(this ITranRepository repository, PurchaseOrder model, Hashtable btItems)
        {
            MELVABEX.Models.DataFacade.CurrentSession.Merge(model);
            return SaveLines(repository, model, btItems);
        }

        private static SysActionResult SaveLines(ITranRepository repository, PurchaseOrder model, Hashtable btItems)
        {
            foreach (PurchaseOrderProducts line in btItems.Values)
            {
                line.OrderId = model.Id;
                repository.SaveOrUpdate(line);
            }
            repository.SubmitChange();
            return new SysActionResult { Result = true, Data = new { model.Id } };
        }

        public static SysActionResult LinqPaging<T>(this ICBCRMQueryFactory factory, Expression<Func<T, object>> selector, Expression<Func<T, bool>> predicate, Func<IQueryable<T>, IQueryable<T>> shape, int page, int pageSize)
        {
            var pagers = shape(factory.Create<T>(false).Where(predicate)).ToPagers(page, pageSize);
            var ret = new SysActionResult { Result = true };
            ret.SetData("Grid", new { Total = pagers.RecordTotal, Row = pagers.Select(NullSafe(selector)).ToList() });
            return ret;
        }

        public static dynamic LinqLoad<T>(this ICBCRMQueryFactory factory, Expression<Func<T, object>> selector, Expression<Func<T, bool>> predicate)
        {
            var shown = NullSafe(selector)(factory.Create<T>(false).First(predicate));
            IDictionary<string, object> model = new ExpandoObject();
            foreach (var prop in shown.GetType().GetProperties())
                model[prop.Name] = prop.GetValue(shown, null);
            return model;
        }

        public static IEnumerable<object> LinqQueryable<T>(this ICBCRMQueryFactory factory, Expression<Func<T, object>> selector, Expression<Func<T, bool>> predicate)
        {
            return factory.Create<T>(false).Where(predicate).ToList().Select(NullSafe(selector));
        }

        public static SysActionResult LinqQuery<T>(this ICBCRMQueryFactory factory, Expression<Func<T, object>> selector, Expression<Func<T, bool>> predicate)
        {
            return new SysActionResult { Result = true, Data = factory.LinqQueryable(selector, predicate).ToList() };
        }

        private static Func<T, object> NullSafe<T>(Expression<Func<T, object>> selector)
        {
            return ((Expression<Func<T, object>>)new NullSafeMembers().Visit(selector)).Compile();
        }

        private class NullSafeMembers : ExpressionVisitor
        {
            protected override Expression VisitMember(MemberExpression node)
            {
                var inner = Visit(node.Expression);
                var access = node.Update(inner);
                if (inner == null || inner is ParameterExpression || inner.Type.IsValueType)
                    return access;
                return Expression.Condition(Expression.Equal(inner, Expression.Constant(null, inner.Type)), Expression.Default(node.Type), access);
            }
        }

        public static IQueryable<T> OrderBy<T>(this IQueryable<T> query, string member, bool descending)
        {
            if (string.IsNullOrEmpty(member) || typeof(T).GetProperty(member) == null)
                return query;
            var p = Expression.Parameter(typeof(T), "p");
            var key = Expression.Lambda(Expression.Property(p, member), p);
            var call = Expression.Call(typeof(Queryable), descending ? "OrderByDescending" : "OrderBy", new[] { typeof(T), key.ReturnType }, query.Expression, Expression.Quote(key));
            return query.Provider.CreateQuery<T>(call);
        }

        public static string ContaineModel(this object model, string member)
        {
            var prop = model == null || member == null ? null : model.GetType().GetProperty(member);
            return prop == null ? "" : Convert.ToString(prop.GetValue(model, null));
        }

        public static string C(this object model, string member)
        {
            return model.GetType().Name + "." + member;
        }
    }
}
