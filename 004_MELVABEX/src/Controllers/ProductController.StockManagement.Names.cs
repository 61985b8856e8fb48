// The stock services, code helpers, views and request helpers ProductController.StockManagement (bills, transfers, ledger, stock-taking, product list) calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Brivenex.QDF.Core.Collections;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
    public partial class ProductController
    {
        private MemberShip MemberShip { get { return memberShip; } }

        private ProductStockService ProductService { get { return new ProductStockService(); } }

        private ProductCodeTableService CodeTableService { get { return new ProductCodeTableService(); } }

        private ProductRecordService RecordService { get { return new ProductRecordService(factory); } }

        private ProductContractService ContractService { get { return new ProductContractService(); } }

        private string msgOfAddStorageProduct;

        private enum State { 未删除 = 0 }

        private void Send_OneTime(string key, object value)
        {
            TempData[key] = value;
        }

        private void ExtendJSonData(JObject json, XDictionary data)
        {
            data.InitializeFromJObject(json);
        }

        private void AddOtherValueFromRequest(object entity)
        {
            foreach (var key in Request.Params.AllKeys)
            {
                var prop = key == null ? null : entity.GetType().GetProperty(key, BindingFlags.Public | BindingFlags.Instance);
                var type = prop == null ? null : Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                if (type == null || !prop.CanWrite || !(type.IsPrimitive || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)))
                    continue;
                var value = Request.Params[key];
                prop.SetValue(entity, string.IsNullOrEmpty(value) && type != typeof(string) ? null : Convert.ChangeType(value, type, CultureInfo.InvariantCulture));
            }
        }
    }

    public class XDictionary
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public object this[string key] { get { object v; return key != null && values.TryGetValue(key, out v) ? v : null; } }

        public void InitializeFromJObject(JObject json)
        {
            foreach (var p in json.Properties())
                values[p.Name] = p.Value is JValue ? ((JValue)p.Value).Value : p.Value;
        }

        public void Push(string key, object value) { values[key] = value; }

        public string String(string key) { var v = this[key]; return v == null ? null : Convert.ToString(v, CultureInfo.InvariantCulture); }

        public int Int32(string key) { return Convert.ToInt32(this[key], CultureInfo.InvariantCulture); }

        public long Int64(string key) { return Convert.ToInt64(this[key], CultureInfo.InvariantCulture); }

        public decimal Decimal(string key) { return Convert.ToDecimal(this[key], CultureInfo.InvariantCulture); }

        public DateTime? DateTime(string key) { var v = this[key]; return v == null || v as string == "" ? (DateTime?)null : Convert.ToDateTime(v, CultureInfo.InvariantCulture); }

        public long Int0(string key) { var v = String(key); return string.IsNullOrEmpty(v) ? 0 : Convert.ToInt64(v, CultureInfo.InvariantCulture); }
    }

    public class StockQuery
    {
        public static List<T> All<T>(Expression<Func<T, bool>> where) where T : Basic<long>
        {
            IEnumerable<T> list = new EntityBiz<T>().FindAll();
            if (where != null)
            {
                var test = where.Compile();
                list = list.Where(t => { try { return test(t); } catch (NullReferenceException) { return false; } });
            }
            return list.ToList();
        }

        public static List<T> Sorted<T>(List<T> list, string direction, string property)
        {
            var prop = typeof(T).GetProperty(property ?? "", BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (prop == null)
                return list;
            return string.Equals(direction, "desc", StringComparison.OrdinalIgnoreCase) ? list.OrderByDescending(t => prop.GetValue(t)).ToList() : list.OrderBy(t => prop.GetValue(t)).ToList();
        }

        public static IPagers<T> Page<T>(List<T> list, int page, int rows)
        {
            return new Pagers<T>(list.Skip((page - 1) * rows).Take(rows).ToList(), page, rows, list.Count);
        }

        public static IPagers<T> Page<T>(Expression<Func<T, bool>> where, int page, int rows, string direction, string property) where T : Basic<long>
        {
            return Page(Sorted(All(where), direction, property), page, rows);
        }

        public static void Save(object entity)
        {
            var factory = MELVABEXAppContext.GetQueryFactory();
            factory.Repository.SaveOrUpdate(entity);
            factory.Repository.SubmitChange();
        }
    }

    public class ProductStockService
    {
        public IPagers<StorageOutAndInBill> SelectStorageOutAndInBillList(Expression<Func<StorageOutAndInBill, bool>> where, int page, int rows, string direction, string property)
        {
            return StockQuery.Page(where, page, rows, direction, property);
        }

        public IPagers<StorageOutAndInBill> SelectStorageOutAndInBillListByNo(Expression<Func<StorageOutAndInBill, bool>> where, int page, int rows, string direction, string property, string groupNo)
        {
            var billIds = StockQuery.All<StorageOutAndIn>(l => l.ByGroup == groupNo).Select(l => l.BillId).ToList();
            return StockQuery.Page(where.And(b => billIds.Contains(b.Id)), page, rows, direction, property);
        }

        public StorageOutAndInBill SelectStorageOutAndInBillById(long? id) { return new EntityBiz<StorageOutAndInBill>().FindById(id); }

        public StorageOutAndInBill FindStorageOutAndInBilByNo(string billNo) { return StockQuery.All<StorageOutAndInBill>(b => b.BillNo == billNo).FirstOrDefault(); }

        public void InsertOrUpdateStorageOutAndInBill(StorageOutAndInBill bill) { StockQuery.Save(bill); }

        public IList<StorageOutAndIn> SelectStorageOutAndInAll(Expression<Func<StorageOutAndIn, bool>> where, string unused = null, string direction = null, string property = null)
        {
            return StockQuery.Sorted(StockQuery.All(where), direction, property);
        }

        public StorageOutAndIn FindStorageOutAndInByItemID(long id) { return new EntityBiz<StorageOutAndIn>().FindById(id); }

        public void InsertOrUpdateStorageOutAndIn(StorageOutAndIn line) { StockQuery.Save(line); }

        public IPagers<StorageTrans> SelectStorageTransList(Expression<Func<StorageTrans, bool>> where, int page, int rows, string direction, string property)
        {
            return StockQuery.Page(where, page, rows, direction, property);
        }

        public IList<StorageTrans> SelectStorageTransList(Expression<Func<StorageTrans, bool>> where = null) { return StockQuery.All(where); }

        public StorageTrans SelectStorageTransById(long id) { return new EntityBiz<StorageTrans>().FindById(id); }

        public void InsertOrUpdateStorageTrans(StorageTrans trans) { StockQuery.Save(trans); }

        public IPagers<StorageTotal> SelectStorageTotalList(Expression<Func<StorageTotal, bool>> where, int page, int rows, string direction, string property)
        {
            return StockQuery.Page(where, page, rows, direction, property);
        }

        public IList<StorageTotal> SelectStorageTotalList(Expression<Func<StorageTotal, bool>> where) { return StockQuery.All(where); }

        public StorageTotal FindStorageTotalByItemID(long billId) { return StockQuery.All<StorageTotal>(t => t.OutId == billId).FirstOrDefault(); }

        public StorageTotal FindStorageTotalByNo(string productNo) { return StockQuery.All<StorageTotal>(t => t.ProductNo == productNo).FirstOrDefault(); }

        public void InsertOrUpdateStorageTotal(StorageTotal total) { StockQuery.Save(total); }

        public IPagers<StorageInventory> SelectStorageInventoryList(Expression<Func<StorageInventory, bool>> where, int page, int rows, string direction, string property)
        {
            return StockQuery.Page(where, page, rows, direction, property);
        }

        public IPagers<StorageInventory> SelectStorageInventoryAll(Expression<Func<StorageInventory, bool>> where, int page, int rows, string direction, string property)
        {
            return StockQuery.Page(where, page, rows, direction, property);
        }

        public StorageInventory SelectStorageInventoryById(long id) { return new EntityBiz<StorageInventory>().FindById(id); }

        public void InsertOrUpdateStorageInventory(StorageInventory inventory) { StockQuery.Save(inventory); }

        public void DeleteStorageInventory(StorageInventory inventory)
        {
            var factory = MELVABEXAppContext.GetQueryFactory();
            factory.Repository.Delete(inventory);
            factory.Repository.SubmitChange();
        }

        public IPagers<StorageCheck> SelectStorageCheckList(Expression<Func<StorageCheck, bool>> where)
        {
            var list = StockQuery.All(where);
            return StockQuery.Page(list, 1, Math.Max(list.Count, 1));
        }

        public IPagers<Product> SelectProductList(Expression<Func<Product, bool>> where, int page, int rows, string direction, string property)
        {
            return StockQuery.Page(where, page, rows, direction, property);
        }

        public IList<Product> SelectProductAll() { return StockQuery.All<Product>(null); }

        public Product SelectProductByID(long id) { return new EntityBiz<Product>().FindById(id); }

        public void InsertOrUpdateProduct(Product product) { StockQuery.Save(product); }
    }

    public class ProductCodeTableService
    {
        public DictionaryData FindDictionaryDataByValue(string value) { return StockQuery.All<DictionaryData>(d => d.Value.ToString() == value).FirstOrDefault(); }

        public IPagers<DictionaryData> SelectCodeTableAll(Expression<Func<DictionaryData, bool>> where, int page, int rows, string direction, string property)
        {
            return StockQuery.Page(where, page, rows, direction, property);
        }

        public IList<DictionaryData> SelectDictionaryDataByWhere(Expression<Func<DictionaryData, bool>> where) { return StockQuery.All(where); }

        public IList<DictionaryData> SelectDictionaryDataAll() { return StockQuery.All<DictionaryData>(null); }
    }

    public class ProductRecordService
    {
        private readonly ICBCRMQueryFactory factory;

        public ProductRecordService(ICBCRMQueryFactory factory) { this.factory = factory; }

        private IList<T> Select<T>(string where, string order, string direction)
        {
            var hql = "from " + typeof(T).Name + (string.IsNullOrWhiteSpace(where) ? "" : " where " + where) + (string.IsNullOrWhiteSpace(order) ? "" : " order by " + order + " " + direction);
            return factory.NRepository.Find<T>(hql, new Dictionary<string, object>()).ToList();
        }

        public IList<RecordConfig> SelectRecordConfigList(string where, string order, string direction) { return Select<RecordConfig>(where, order, direction); }

        public IList<DBRelation> SelectDBRelationList(string where, string order, string direction) { return Select<DBRelation>(where, order, direction); }

        public object ExecuteGetIdbySqlArray(string sql) { return factory.NRepository.Find(sql).Tables[0].Rows[0][0]; }

        public MasterDataInfo SelectMasterDataInfoByValue(string value) { return StockQuery.All<MasterDataInfo>(m => m.Value == value).FirstOrDefault(); }

        public RecordConfig FindRecordConfigByID(long id) { return new EntityBiz<RecordConfig>().FindById(id); }

        public void InsertHistoryAction(HistoryAction action) { StockQuery.Save(action); }
    }

    public class ProductContractService
    {
        public IList<ContractDetails> SelectContractItemList(Expression<Func<ContractDetails, bool>> where) { return StockQuery.All(where); }
    }

    public class Code
    {
        public static string CodeProduct<T>(string login, IList<T> existing, string kind)
        {
            return kind + login + (existing.Count + 1).ToString("0000");
        }
    }

    public class StorageCode : Code
    {
    }

    public static class StorageConstant
    {
        public static IDictionary<string, long> StorageId
        {
            get { return new EntityBiz<Storage>().FindAll().Where(s => s.Name != null).GroupBy(s => s.Name).ToDictionary(g => g.Key, g => g.First().Id); }
        }
    }

    public static class PredicateOr
    {
        public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
        {
            var body = new ParameterSwap(right.Parameters[0], left.Parameters[0]).Visit(right.Body);
            return Expression.Lambda<Func<T, bool>>(Expression.OrElse(left.Body, body), left.Parameters);
        }
    }

    public class StorageOutAndInBillView
    {
        public string BillNo { get; set; }
        public string ContractNum { get; set; }
        public decimal FromNo { get; set; }
        public long BillId { get; set; }
        public long FromId { get; set; }
        public long StorageId { get; set; }
        public long? InId { get; set; }
        public int Direction { get; set; }
        public string Type { get; set; }
        public string Remark { get; set; }
        public User ActionBy { get; set; }
        public string StateName { get; set; }
        public DateTime ActionTime { get; set; }
        public string ActionByGroupName { get; set; }
        public string ActionUserName { get; set; }
        public long ActionByGroup { get; set; }
        public decimal InventoryNumber { get; set; }
        public decimal Number { get; set; }
        public int State { get; set; }
        public int Version { get; set; }
        public User AddBy { get; set; }
    }

    public class ProductId
    {
        public decimal HigherTead { get; set; }
        public decimal LowerLimit { get; set; }
        public decimal TopLimit { get; set; }
        public decimal LowerTead { get; set; }
        public string Standard { get; set; }
        public string UnitOfWeight { get; set; }
        public string Name { get; set; }
        public string CategoryName { get; set; }
        public long? CategoryNo { get; set; }
        public string Code { get; set; }
        public long ID { get; set; }
    }
}
