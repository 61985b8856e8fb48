using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using LinqToExcel;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using MELVABEX.Utility;
using Newtonsoft.Json.Linq;
using Brivenex.QDF.LinqToHqlProvider;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// The names ServicesController.ListsAndImports calls for its lists and imports: the session member, the
    /// result, and its services, which read through the application's query factory.
    /// </summary>
    public partial class ServicesController
    {
        private MemberShip memberShip { get { return MELVABEXSessionManager.Identity(null) ?? new MemberShip(); } }

        private long getUserId()
        {
            var user = memberShip.Current;
            return user == null ? 0 : user.Id;
        }

        private ActionResult objResult(SysActionResult result) { return result; }

        /// <summary>The site runs as the web edition.</summary>
        private bool isWeb { get { return true; } }

        /// <summary>The customer import in use (appSettings "customerProvider"): "ccht" imports calls, otherwise customers.</summary>
        private string customerProvider { get { return ConfigurationManager.AppSettings["customerProvider"] ?? "default"; } }

        private EntityService<FollowUp> followUpService { get { return new EntityService<FollowUp>(); } }
        private EntityService<CusServices> cusServicesService { get { return new EntityService<CusServices>(); } }
        private EntityService<CusContact> cusContactService { get { return new EntityService<CusContact>(); } }
        private EntityService<Meet> meetService { get { return new EntityService<Meet>(); } }
        /// <summary>The ways of the service records are dictionary entries.</summary>
        private EntityService<DictionaryData> wayService { get { return new EntityService<DictionaryData>(); } }
        private EntityService<ExpandoFields> cusFieldService { get { return new EntityService<ExpandoFields>(); } }
        private UserService userService { get { return new UserService(); } }
        private CustomerService customerService { get { return new CustomerService(); } }
        private ContactService contactService { get { return new ContactService(); } }
        private SaleService saleService { get { return new SaleService(); } }
        private SaleService _contractSaleService { get { return new SaleService(); } }

        /// <summary>The custom fields of the records.</summary>
        private IQueryable<ExpandoFields> CustomField { get { return MELVABEXAppContext.GetQueryFactory().Query<ExpandoFields>(false); } }

        /// <summary>The custom field a column option names ("cus" and the field's name).</summary>
        private string GetCusFieldName(string option)
        {
            return option.Substring(3).TrimStart('_');
        }

        /// <summary>Writes the list to the client as an Excel file, one column per plain property.</summary>
        private void SaveStandardExcel<T>(IList<T> list, string fileName) where T : class, new()
        {
            var display = typeof(T).GetProperties()
                .Where(p => p.PropertyType.IsValueType || p.PropertyType == typeof(string))
                .ToDictionary(p => p.Name, p => p.Name);
            new Excel().Write(list, display, fileName);
        }

        /// <summary>
        /// Reads an uploaded sheet: an Excel workbook's first sheet, or text split by the given
        /// character. The first row names the columns; a column named after a property of the
        /// customer carries that field as its option.
        /// </summary>
        private WorkSheetInfo GetWorkSheetByInfo(HttpPostedFileBase file, char split)
        {
            var info = new WorkSheetInfo();
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + Path.GetExtension(file.FileName));
            try
            {
                file.SaveAs(path);
                if (file.FileName.EndsWith(".xls") || file.FileName.EndsWith(".xlsx"))
                {
                    var excel = new ExcelQueryFactory(path);
                    info.WorkSheet = excel.WorksheetNoHeader(excel.GetWorksheetNames().First()).ToList().AsQueryable();
                }
                else
                {
                    info.WorkSheet = System.IO.File.ReadAllLines(path).Where(l => l.Trim().Length > 0)
                        .Select(l => new RowNoHeader(l.Split(split).Select(v => new Cell(v.Trim().Length == 0 ? null : v.Trim()))))
                        .ToList().AsQueryable();
                }
                var head = info.WorkSheet.FirstOrDefault();
                info.Columns = head == null ? new UploadFileColumn[0] : head.Select(c => UploadFileColumn.For(c.ToString())).ToArray();
            }
            catch (Exception ex)
            {
                info.Error = ex.Message;
                info.Columns = new UploadFileColumn[0];
            }
            finally
            {
                System.IO.File.Delete(path);
            }
            return info;
        }

        private dynamic ImportCusData(IQueryable<RowNoHeader> sheet, bool preview, int optionExists, char split, bool canSea, IEnumerable<string> userColumns, bool isTest)
        {
            return CustomerImport.Import(sheet, isTest, canSea, userColumns, null, 0, 0);
        }

        private dynamic ImportCusData(IQueryable<RowNoHeader> sheet, bool preview, int optionExists, char split, bool canSea, IEnumerable<string> fields, float telType, string[] userColumns, long removeRepetitive)
        {
            return CustomerImport.Import(sheet, preview, canSea, userColumns, fields, removeRepetitive, 0);
        }

        /// <summary>The import of one's own customers: each is the importing member's.</summary>
        private dynamic ByselfImportData(IQueryable<RowNoHeader> sheet, bool preview, int optionExists, char split, bool canSea, IEnumerable<string> userColumns, int removeRepetitive)
        {
            return CustomerImport.Import(sheet, preview, canSea, userColumns, null, removeRepetitive, getUserId());
        }

        /// <summary>An uploaded sheet: its rows, its columns (the first row) or the reading error.</summary>
        public class WorkSheetInfo
        {
            public string Error { get; set; }
            public UploadFileColumn[] Columns { get; set; }
            public IQueryable<RowNoHeader> WorkSheet { get; set; }
        }

        public class UploadFileColumn
        {
            public string Name { get; set; }
            /// <summary>The customer field the column fills (a StaticField), or null.</summary>
            public object Option { get; set; }

            public static UploadFileColumn For(string name)
            {
                var prop = name == null ? null : typeof(Customer).GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                return new UploadFileColumn { Name = name, Option = prop == null ? null : new StaticField { name = prop.Name, type = prop.PropertyType == typeof(User) ? "user" : "field" } };
            }
        }

        /// <summary>A built-in customer field; "user" fields hold a member's user name.</summary>
        public class StaticField
        {
            public string name;
            public string type;
        }

        public static class CommHelper
        {
            public static int toInt(object value, int defaultValue = 0)
            {
                int result;
                return value != null && int.TryParse(value.ToString(), out result) ? result : defaultValue;
            }

            public static int toInt32(object value) { return toInt(value); }

            public static long toLong(object value)
            {
                return value == null ? 0 : value.ToString().ToLong();
            }

            public static float toFloat(object value)
            {
                float result;
                return value != null && float.TryParse(value.ToString(), out result) ? result : 0;
            }

            public static bool toBool(object value, bool defaultValue = false)
            {
                if (value == null || value.ToString().Length == 0) return defaultValue;
                var text = value.ToString();
                bool result;
                return bool.TryParse(text, out result) ? result : text == "1" || text.Equals("on", StringComparison.OrdinalIgnoreCase);
            }

            public static string toString(object value) { return value == null ? "" : value.ToString(); }
        }

        public static class FollowUpStatus
        {
            /// <summary>A visit made (a record saved from the form).</summary>
            public const int Done = 0;
            /// <summary>A planned visit (FollowUpAdd saves the next visit with 1).</summary>
            public const int Process = 1;
        }

        public enum CustomerType
        {
            NEW = 0,
            OLD_FEED = 1,
            OLD_CONFIG = 2
        }

        public enum OrderStatus
        {
        }

        /// <summary>
        /// The records of one entity, outside the recycle bin. The search values filter by the
        /// property path their key names (case ignored, an entity compared by its id); a value of
        /// several ids separated by commas matches any of them.
        /// </summary>
        public class EntityService<T> where T : Basic<long>
        {
            public IList<T> AccordingTimeSearch(Expression<Func<T, bool>> where, IDictionary<string, object> search = null)
            {
                IEnumerable<T> list = new EntityBiz<T>().FindAll();
                // A condition over a reference the record lacks (no customer, no state) selects it
                // not, as the join of a query would not.
                if (where != null)
                {
                    var test = where.Compile();
                    list = list.Where(t => { try { return test(t); } catch (NullReferenceException) { return false; } });
                }
                if (search != null)
                {
                    foreach (var pair in search)
                    {
                        var values = pair.Value.ToString().Split(',').Select(v => v.Trim()).ToList();
                        list = list.Where(t => values.Contains(PathValue(t, pair.Key)));
                    }
                }
                return list.OrderByDescending(t => t.AddTime).ToList();
            }

            public IList<T> getMany(Expression<Func<T, bool>> where) { return AccordingTimeSearch(where); }

            public T Get(Expression<Func<T, bool>> where) { return AccordingTimeSearch(where).FirstOrDefault(); }

            public IList<T> getManyByHql(string hql)
            {
                return Factory.NRepository.Find<T>(hql, new Dictionary<string, object>()).ToList();
            }

            private static ICBCRMQueryFactory Factory { get { return MELVABEXAppContext.GetQueryFactory(); } }

            private static string PathValue(object target, string path)
            {
                foreach (var name in path.Split('.'))
                {
                    if (target == null) return null;
                    var prop = target.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    target = prop == null ? null : prop.GetValue(target, null);
                }
                var entity = target as Basic<long>;
                return entity != null ? entity.Id.ToString() : target == null ? null : target.ToString();
            }
        }

        public class UserService
        {
            public User Load(long id) { return new EntityBiz<User>().FindById(id); }
            public User GetSObjectById(long id) { return Load(id); }
            public IList<User> getAllUser() { return new EntityBiz<User>().FindAll(); }
        }

        public class CustomerService
        {
            public Customer GetCusById(long id) { return new EntityBiz<Customer>().FindById(id); }

            public object getOneByHql(string hql)
            {
                return MELVABEXAppContext.GetQueryFactory().NRepository.Find<object>(hql, new Dictionary<string, object>()).FirstOrDefault();
            }
        }

        public class ContactService
        {
            /// <summary>A page of the contacts the condition selects, in the given order; total is the count of all.</summary>
            public IList<Contacts> BeforeSearch(int skip, int take, out int total, IList<NHibernate.Criterion.Order> order, Expression<Func<Contacts, bool>> where)
            {
                var list = MELVABEXAppContext.GetQueryFactory().Query<Contacts>(false).Where(where).ToList().AsEnumerable();
                foreach (var o in order)
                {
                    var parts = o.ToString().Split(' ');
                    var prop = typeof(Contacts).GetProperty(parts[0]);
                    list = parts.Length > 1 && parts[1] == "desc" ? list.OrderByDescending(c => prop.GetValue(c, null)) : list.OrderBy(c => prop.GetValue(c, null));
                }
                total = list.Count();
                return (take > 0 ? list.Skip(skip).Take(take) : list.Skip(skip)).ToList();
            }
        }

        /// <summary>The sales orders: the after-sale return visits and the staff's charges.</summary>
        public class SaleService
        {
            private static IQueryable<SalesOrder> Orders { get { return MELVABEXAppContext.GetQueryFactory().Query<SalesOrder>(false).Where(s => s.InRecycleBin == false); } }

            /// <summary>
            /// A page of the orders the condition selects, narrowed by the return-visit search:
            /// reservestatus, reservetime (a day), reservebytime (a month, yyyy-MM), reservebyid (the
            /// charging member, 0 = any), locationmark (in the charging member's address), eler/elei
            /// (the two evaluations), certain (visited).
            /// </summary>
            public IList<SalesOrder> Search(int skip, int take, out int total, IDictionary<string, object> search, Func<SalesOrder, bool> where)
            {
                IEnumerable<SalesOrder> list = Orders.ToList().Where(where);
                Func<string, string> text = key => search.ContainsKey(key) ? search[key].ToString() : null;
                string status = text("reservestatus"), day = text("reservetime"), month = text("reservebytime"), mark = text("locationmark"), r = text("eler"), i = text("elei");
                var chargeBy = search.ContainsKey("reservebyid") ? (long)search["reservebyid"] : 0;
                if (status != null) list = list.Where(s => s.EvaluateStatus == status);
                if (day != null) list = list.Where(s => s.ReserveTime != null && s.ReserveTime.Value.ToString("yyyy-MM-dd") == day);
                if (month != null) list = list.Where(s => s.ReserveTime != null && s.ReserveTime.Value.ToString("yyyy-MM") == month);
                if (chargeBy > 0) list = list.Where(s => s.ChargeBy != null && s.ChargeBy.Id == chargeBy);
                if (mark != null) list = list.Where(s => s.ChargeBy != null && (s.ChargeBy.Group == null ? "" : s.ChargeBy.Group.Name ?? "").Contains(mark));
                if (r != null) list = list.Where(s => s.EvaluateR.ToString() == r);
                if (i != null) list = list.Where(s => s.EvaluateI.ToString() == i);
                if (search.ContainsKey("certain")) list = list.Where(s => s.VisitTime != null);
                list = list.OrderByDescending(s => s.AddTime).ToList();
                total = list.Count();
                return (take > 0 ? list.Skip(skip).Take(take) : list.Skip(skip)).ToList();
            }

            /// <summary>An order whose customer was visited after it was approved carries that visit's time.</summary>
            public void FillEvaluate(IList<SalesOrder> orders)
            {
                var visits = new EntityBiz<FollowUp>().FindAll();
                foreach (var order in orders.Where(o => o.Customer != null && o.VisitTime == null))
                {
                    var visit = visits.Where(f => f.CustomerId == order.Customer.Id && f.AddTime >= order.ApprovingTime).OrderBy(f => f.AddTime).FirstOrDefault();
                    if (visit != null) order.VisitTime = visit.AddTime;
                }
            }

            public IList<SalesOrder> GetAll() { return Orders.ToList(); }

            /// <summary>The member's charges over the orders he is charged with.</summary>
            public decimal GetEmpStaffCharge(IList<SalesOrder> orders, long userId)
            {
                return orders.Where(o => o.ChargeBy != null && o.ChargeBy.Id == userId).Sum(o => o.Charges ?? 0);
            }

            /// <summary>The member's place (1 = most) among the members by charges.</summary>
            public int GetEmpStaffRankCharge(IList<SalesOrder> orders, long userId)
            {
                var own = GetEmpStaffCharge(orders, userId);
                return orders.Where(o => o.ChargeBy != null).GroupBy(o => o.ChargeBy.Id).Count(g => g.Key != userId && g.Sum(o => o.Charges ?? 0) > own) + 1;
            }
        }

        /// <summary>
        /// Rows of an uploaded sheet made into records: the first row names the columns, a column
        /// named after a property of the record fills it (a member's user name for a user).
        /// </summary>
        public static class SheetImport
        {
            public static List<Dictionary<string, string>> Rows(IQueryable<RowNoHeader> sheet, IEnumerable<string> columns = null)
            {
                var rows = sheet.ToList();
                if (rows.Count == 0) return new List<Dictionary<string, string>>();
                var head = rows[0].Select(c => c.ToString()).ToList();
                var taken = columns == null ? null : new HashSet<string>(columns.Where(c => !string.IsNullOrEmpty(c)));
                return rows.Skip(1).Select(r => Enumerable.Range(0, head.Count)
                        .Where(i => head[i] != null && (taken == null || taken.Contains(head[i])))
                        .ToDictionary(i => head[i], i => i < r.Count ? r[i].ToString() : null))
                    .Where(d => d.Values.Any(v => v != null)).ToList();
            }

            public static T Record<T>(Dictionary<string, string> row) where T : new()
            {
                var record = new T();
                foreach (var pair in row.Where(p => p.Value != null))
                {
                    var prop = typeof(T).GetProperty(pair.Key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    if (prop == null || !prop.CanWrite) continue;
                    var type = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                    if (type == typeof(User))
                        prop.SetValue(record, MELVABEXAppContext.GetQueryFactory().Query<User>(false).Where(u => u.UserName == pair.Value).FirstOrDefault(), null);
                    else if (type == typeof(string) || type.IsPrimitive || type == typeof(decimal) || type == typeof(DateTime))
                        prop.SetValue(record, Convert.ChangeType(pair.Value, type), null);
                }
                return record;
            }

            public static User CurrentUser
            {
                get { var ship = MELVABEXSessionManager.Identity(null); return ship == null ? null : ship.Current; }
            }
        }

        /// <summary>The customer import: a preview gives the rows read, else the customers saved.</summary>
        public static class CustomerImport
        {
            /// <param name="canSea">the customers go to the public pool</param>
            /// <param name="removeRepetitive">1: a customer whose name is taken already is left out</param>
            /// <param name="ownerId">the member owning the customers, 0 for none</param>
            public static object Import(IQueryable<RowNoHeader> sheet, bool preview, bool canSea, IEnumerable<string> userColumns, IEnumerable<string> columns, long removeRepetitive, long ownerId)
            {
                var rows = SheetImport.Rows(sheet, columns);
                if (preview) return new { data = rows };
                var factory = MELVABEXAppContext.GetQueryFactory();
                var names = new HashSet<string>(factory.Query<Customer>(false).Where(c => c.InRecycleBin == false).Select(c => c.Name).ToList());
                var saved = new List<object>();
                foreach (var row in rows)
                {
                    var customer = SheetImport.Record<Customer>(row);
                    if (string.IsNullOrEmpty(customer.Name) || (removeRepetitive == 1 && names.Contains(customer.Name))) continue;
                    names.Add(customer.Name);
                    customer.AddBy = customer.AddBy ?? SheetImport.CurrentUser;
                    customer.AddTime = DateTime.Now;
                    customer.IsOpen = canSea;
                    if (ownerId > 0) customer.Owner = ownerId;
                    factory.Repository.Save(customer);
                    saved.Add(customer);
                }
                factory.Repository.SubmitChange();
                return new { data = saved.Cast<Customer>().Select(c => new { id = c.Id, name = c.Name }).ToList() };
            }
        }

        /// <summary>The call-centre imports and the customer lists of the service desk.</summary>
        public static class LogicTaskService
        {
            /// <summary>Saves each row as a call record of the member (its number, name, time...).</summary>
            public static object CallsChtImportData(IQueryable<RowNoHeader> sheet, long userId, char split, bool canSea = false, bool leadtel2sales = false, long removeRepetitive = 0)
            {
                var factory = MELVABEXAppContext.GetQueryFactory();
                var user = (User)factory.NRepository.FindById(typeof(User), userId);
                var numbers = new HashSet<string>(factory.Query<Calls>(false).Where(c => c.InRecycleBin == false).Select(c => c.CallNum).ToList());
                var saved = new List<Calls>();
                foreach (var row in SheetImport.Rows(sheet))
                {
                    var call = SheetImport.Record<Calls>(row);
                    if (string.IsNullOrEmpty(call.CallNum) || (removeRepetitive == 1 && numbers.Contains(call.CallNum))) continue;
                    numbers.Add(call.CallNum);
                    call.AddBy = user;
                    call.AddTime = DateTime.Now;
                    call.EmployeeId = userId;
                    factory.Repository.Save(call);
                    saved.Add(call);
                }
                factory.Repository.SubmitChange();
                return new { data = saved.Select(c => new { id = c.Id, callnum = c.CallNum, name = c.Name }).ToList() };
            }

            public static object CallsChtImportData(IQueryable<RowNoHeader> sheet, long userId, char split, long removeRepetitive)
            {
                return CallsChtImportData(sheet, userId, split, false, false, removeRepetitive);
            }

            /// <summary>The member's own import of call records.</summary>
            public static object ByselfImportData(IQueryable<RowNoHeader> sheet, long userId, char split, bool canSea, bool leadtel2sales)
            {
                return CallsChtImportData(sheet, userId, split, canSea, leadtel2sales);
            }

            /// <summary>The customers of the given follow-ups.</summary>
            public static IList<Customer> RetriveFollowUpCustomersByIds(long[] ids)
            {
                var factory = MELVABEXAppContext.GetQueryFactory();
                var customerIds = factory.Query<FollowUp>(false).Where(f => f.Id.In(ids)).Select(f => f.CustomerId).ToList().Distinct().ToArray();
                return customerIds.Length == 0 ? new List<Customer>() : factory.Query<Customer>(false).Where(c => c.Id.In(customerIds) && c.InRecycleBin == false).ToList();
            }

            /// <summary>
            /// The customers the parameters select (addby: the adding member; isShare: shared to
            /// others or not), ordered by sidx (isAsc), each with its id, name and the listed properties.
            /// </summary>
            public static SysActionResult GetCustomers(JObject param, IList<string> properties)
            {
                var addBy = (long)param["addby"].ToString().ToLong();
                IEnumerable<Customer> list = MELVABEXAppContext.GetQueryFactory().Query<Customer>(false)
                    .Where(c => c.InRecycleBin == false && c.AddBy.Id == addBy).ToList();
                if (param["isShare"] != null)
                {
                    var shared = (bool)param["isShare"];
                    list = list.Where(c => (c.ShareTo != null && c.ShareTo.Count > 0) == shared);
                }
                var sort = typeof(Customer).GetProperty((string)param["sidx"] ?? "id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (sort != null)
                    list = param["isAsc"] != null && (bool)param["isAsc"] ? list.OrderBy(c => sort.GetValue(c, null)) : list.OrderByDescending(c => sort.GetValue(c, null));
                var rows = list.Select(c =>
                {
                    var row = new Dictionary<string, object> { { "id", c.Id }, { "name", c.Name } };
                    foreach (var name in properties)
                    {
                        var prop = typeof(Customer).GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                        if (prop != null) row[name] = prop.GetValue(c, null);
                    }
                    return row;
                }).ToList();
                return new SysActionResult(rows) { Result = true };
            }
        }
    }
}
