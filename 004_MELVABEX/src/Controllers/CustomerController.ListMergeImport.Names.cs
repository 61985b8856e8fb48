// What CustomerController.ListMergeImport calls (its services, request parameters, query helpers, settings and import helpers), written from its calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using Brivenex.QDF.IDAL;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using NHibernate.Criterion;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace MELVABEX.Controllers
{
    public partial class CustomerController
    {
        private User user { get { return curr.Current; } }
        private TransactionExecutor tran { get { return new TransactionExecutor(); } }
        private CustomerRecords customerQueryService { get { return new CustomerRecords(); } }
        private CustomerRecords customerService { get { return new CustomerRecords(); } }
        private DictionaryDataService dictionaryDataService { get { return new DictionaryDataService(); } }
        private DictionaryDataService DictionaryDataService { get { return dictionaryDataService; } }
        private OpportunityRecords opportunityService { get { return new OpportunityRecords(); } }
        private ProjectRecords projDAL { get { return new ProjectRecords(); } }
        private CustomerQuestionRecords customerQuestionService { get { return new CustomerQuestionRecords(); } }
        private CustomerQuestionRecords customerLifeCycleHistoryService { get { return customerQuestionService; } }
        private EntityDal CCDAL { get { return new EntityDal(); } }
        private EntityDal CCSCAL { get { return CCDAL; } }

        /// <summary>The page size of a list when the request names none (chosen here).</summary>
        private const int DefultPageSize = 10;

        /// <summary>The captured locals of .ListMergeImport's import (its host's closure fields).</summary>
        private int errCount, errorflag;
        private HSSFWorkbook errLy;

        private RequestParams GetRequestParams()
        {
            return new RequestParams(Request);
        }

        /// <summary>Whether the member's data authority over customers reaches the record of the type and id.</summary>
        private bool Validate<T>(long id)
        {
            return Validate(typeof(T), id);
        }

        private bool Validate(Type type, long id)
        {
            var customer = MELVABEXAppContext.GetQueryFactory().NRepository.FindById(type, id) as Customer;
            var users = curr.GetAuthUsers(CustomerService.CustomerModule);
            return customer != null && (users == null || (customer.Owner.HasValue && users.Contains(customer.Owner.Value)));
        }

        /// <summary>Gives the new customer the default values of the customers' extended fields.</summary>
        private void SyncDefaultFields(Customer customer)
        {
            customer.Expandos = MELVABEXAppContext.GetQueryFactory().FindExpandoField("Customer", true).ToDictionary(f => f.Name, f => f.DefaultVal);
        }

        /// <summary>Saves the entity and shows it in the view of that name.</summary>
        private ActionResult add(Basic<long> entity, string viewName)
        {
            var factory = MELVABEXAppContext.GetQueryFactory();
            factory.Repository.SaveOrUpdate(entity);
            factory.Repository.SubmitChange();
            return View(viewName, entity);
        }

        /// <summary>A new entity of the request's fields.</summary>
        private T responseResult<T>() where T : class, new()
        {
            var entity = new T();
            TryUpdateModel(entity);
            return entity;
        }

        private ActionResult HTML(string html)
        {
            return Content(html, "text/html");
        }

        private static string HSSFffectiveString(string text)
        {
            return (text ?? "").Trim();
        }

        /// <summary>Not derivable: the error columns .ListMergeImport reads are written by the validators no file holds.</summary>
        private int ValidateConfigPlanValidaters(HSSFWorkbook wb, ConfigValidaterInstance[] plans)
        {
            throw new NotSupportedException();
        }

        private void HSSFErrorFill(ISheet sheetMsg, ICell name, ICell contact, ICell result, ICellStyle style, HSSFWorkbook wb, int index)
        {
            throw new NotSupportedException();
        }

        private void SaveCustomerValidMsgForHiddenSheet(ISheet sheetMsg, string path, HSSFWorkbook wb, List<Importer> imports)
        {
            throw new NotSupportedException();
        }
    }

    public partial class BaseController
    {
        /// <summary>The customer action (Add, Delete, Edit) the session holds.</summary>
        public string CRMCustomerActionTarget()
        {
            var session = System.Web.HttpContext.Current == null ? null : System.Web.HttpContext.Current.Session;
            return session == null ? null : session["CRMCustomerActionTarget"] as string;
        }
    }

    /// <summary>Runs the work and commits the request's repository once.</summary>
    public class TransactionExecutor
    {
        /// <summary>The request's one query factory, whose repository queues the writes of .ListMergeImport's services.</summary>
        public static ICBCRMQueryFactory Factory
        {
            get
            {
                var items = HttpContext.Current.Items;
                return (ICBCRMQueryFactory)(items[typeof(TransactionExecutor)] ?? (items[typeof(TransactionExecutor)] = MELVABEXAppContext.GetQueryFactory()));
            }
        }

        public void TransactionExecute(Action work)
        {
            work();
            Factory.Repository.SubmitChange();
        }
    }

    /// <summary>The request's values by name (form, then query string).</summary>
    public class RequestParams
    {
        private readonly HttpRequestBase request;

        public RequestParams(HttpRequestBase request)
        {
            this.request = request;
        }

        public string this[string name]
        {
            get { return request.Form[name] ?? request.QueryString[name]; }
        }

        public string this[string name, string defaultValue]
        {
            get { return string.IsNullOrEmpty(this[name]) ? defaultValue : this[name]; }
        }

        public long this[string name, long defaultValue]
        {
            get { long value; return long.TryParse(this[name], out value) ? value : defaultValue; }
        }

        public int this[string name, int defaultValue]
        {
            get { int value; return int.TryParse(this[name], out value) ? value : defaultValue; }
        }
    }

    /// <summary>Customers, their contacts and their level, over the request's repository.</summary>
    public class CustomerRecords
    {
        private ICBCRMQueryFactory Factory { get { return TransactionExecutor.Factory; } }

        public Customer Customer(long id)
        {
            return new EntityBiz<Customer>().FindById(id);
        }

        public IEnumerable<Contacts> Contacts(long customerId)
        {
            return Factory.Query<Contacts>().Where(c => c.Customer.Id == customerId && c.InRecycleBin == false).ToList();
        }

        public void UpdateCustomer(Customer customer)
        {
            Factory.Repository.Update(customer);
        }

        /// <summary>A customer with an owner is taken.</summary>
        public bool IsLockToUpdate(Customer customer)
        {
            return customer.Owner.HasValue && customer.Owner.Value != 0;
        }

        /// <summary>Sets the customer's life-cycle level (and its state, when given) and saves it.</summary>
        public void ChangeLevel(Customer customer, int level, string StateIds = null)
        {
            var cycle = customer.LifeCycle ?? new CustomerLifeCycle();
            cycle.Level = level;
            if (!string.IsNullOrEmpty(StateIds))
                cycle.State = int.Parse(StateIds);
            Factory.Repository.SaveOrUpdate(cycle);
            customer.LifeCycle = cycle;
            UpdateCustomer(customer);
        }

        public void DeleteCustomer(Customer customer)
        {
            customer.InRecycleBin = true;
            UpdateCustomer(customer);
        }
    }

    /// <summary>A customer's sales opportunities.</summary>
    public class OpportunityRecords
    {
        public IEnumerable<SalesOpportunities> Opportunitys(long customerId)
        {
            return new EntityBiz<SalesOpportunities>().FindAll().Where(o => o.Customer == customerId);
        }
    }

    /// <summary>The projects of a member.</summary>
    public class ProjectRecords
    {
        public List<Project> QueryAll(long userId)
        {
            return new EntityBiz<Project>().FindAll().Where(p => p.ProjectUser != null && p.ProjectUser.Id == userId).ToList();
        }
    }

    /// <summary>Customer questions and the customers' life-cycle history.</summary>
    public class CustomerQuestionRecords
    {
        private ICBCRMQueryFactory Factory { get { return TransactionExecutor.Factory; } }

        public IQueryable<CustomerQuestion> QHqlQueryAll { get { return Factory.Query<CustomerQuestion>().Where(q => q.InRecycleBin == false); } }

        public CustomerQuestion CustomerQuestion(long id)
        {
            return new EntityBiz<CustomerQuestion>().FindById(id);
        }

        public void AddOperHistory(Basic<long> record)
        {
            Factory.Repository.Save(record);
        }

        public void UpdateCustomerQuestion(CustomerQuestion question)
        {
            Factory.Repository.Update(question);
        }

        /// <summary>Not derivable: no file says to which level a customer falls when its consultations end.</summary>
        public void UpdateCustomerLevel(long customerId)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>Records of one entity by id, its listing and saving, and detached criteria queries.</summary>
    public class EntityDal
    {
        public IEnumerable<T> Search<T>() where T : Basic<long>
        {
            return new EntityBiz<T>().FindAll();
        }

        public T Get<T>(long id) where T : Basic<long>
        {
            return new EntityBiz<T>().FindById(id);
        }

        public void SaveOrUpdate(object entity)
        {
            TransactionExecutor.Factory.Repository.SaveOrUpdate(entity);
        }

        public IList<T> Query<T>(QDetachedHqlQuery query)
        {
            var session = ((Repository)MELVABEXAppContext.GetQueryFactory().NRepository).SessionFactory.GetCurrentSession();
            return query.Criteria.GetExecutableCriteria(session).List<T>();
        }

        /// <summary>Records an import file as a customer import, answering its id.</summary>
        public long AddCustomerInOutHistory(string FileName, string Owner_DEL)
        {
            var history = new CustomerInOutHistory { FileName = FileName, OwnerDel = Owner_DEL, AddTime = DateTime.Now };
            TransactionExecutor.Factory.NRepository.Save(history);
            return history.Id;
        }
    }

    /// <summary>The customer merge services by their contracts.</summary>
    public static class CCContainer
    {
        public static T Resolve<T>() where T : class
        {
            return new CustomerMerge() as T;
        }
    }

    public interface ICustomerMergeQueryService
    {
        List<Customer> GetRelativeCustomers(Customer customer);
    }

    public interface ICustomerMergeCommand
    {
        void MergeCustomer(Customer target, Customer source);
        Contacts MergeContact(Contacts source, Contacts target);
    }

    /// <summary>Customers related by name or telephone are merge candidates; a merge moves the source's contacts to the
    /// target and the source to the recycle bin.</summary>
    public class CustomerMerge : ICustomerMergeQueryService, ICustomerMergeCommand
    {
        private IRepository Repository { get { return TransactionExecutor.Factory.Repository; } }

        public List<Customer> GetRelativeCustomers(Customer customer)
        {
            return new EntityBiz<Customer>().FindAll().Where(c => c.Id != customer.Id && (c.Name == customer.Name
                || (!string.IsNullOrEmpty(customer.CompanyTel1) && c.CompanyTel1 == customer.CompanyTel1))).ToList();
        }

        public void MergeCustomer(Customer target, Customer source)
        {
            foreach (var contact in source.Contacts ?? new List<Contacts>())
            {
                contact.Customer = target;
                Repository.Update(contact);
            }
            source.InRecycleBin = true;
            Repository.Update(source);
        }

        public Contacts MergeContact(Contacts source, Contacts target)
        {
            foreach (var prop in typeof(Contacts).GetProperties().Where(p => p.CanWrite && p.Name != "Id" && p.PropertyType == typeof(string)))
                if (string.IsNullOrEmpty((string)prop.GetValue(target)))
                    prop.SetValue(target, prop.GetValue(source));
            source.InRecycleBin = true;
            Repository.Update(source);
            Repository.Update(target);
            return target;
        }
    }

    /// <summary>The entity a detached query reads.</summary>
    public class HqlBasicQueryNames
    {
        public Type EntityType { get; private set; }

        public HqlBasicQueryNames(Type entityType)
        {
            EntityType = entityType;
        }
    }

    /// <summary>A detached criteria query over one entity: its conditions (and-ed) and its order.</summary>
    public class QDetachedHqlQuery
    {
        public DetachedCriteria Criteria { get; private set; }

        public QDetachedHqlQuery(HqlBasicQueryNames names)
        {
            Criteria = DetachedCriteria.For(names.EntityType);
        }

        public QDetachedHqlQuery OpenWhere() { return this; }

        public QDetachedHqlQuery CloseWhere() { return this; }

        public QDetachedHqlQuery HqlAndCriteria(ICriterion criterion)
        {
            Criteria.Add(criterion);
            return this;
        }

        public QDetachedHqlQuery HqlSelect { get { return this; } }

        public void OrderBy(OrderMarkEntity[] orders)
        {
            foreach (var order in orders)
                Criteria.AddOrder(order.Order);
        }
    }

    public class OrderMarkEntity
    {
        public Order Order { get; set; }
    }

    public static class OrderMark
    {
        public static OrderMarkEntity Asc(string property)
        {
            return new OrderMarkEntity { Order = Order.Asc(property) };
        }
    }

    /// <summary>An order clause as text.</summary>
    public class QString
    {
        private readonly string text;

        public QString(string text)
        {
            this.text = text;
        }

        public string OrderByString() { return text; }

        public string Desc() { return text + " desc"; }

        public static class OrderBy
        {
            public static string Desc(string property) { return property + " desc"; }
        }
    }

    /// <summary>A query's conditions and a page of its records.</summary>
    public class QHqlQueryCriterion<T>
    {
        private IQueryable<T> query;

        public QHqlQueryCriterion(IQueryable<T> query)
        {
            this.query = query;
        }

        public void Where(Expression<Func<T, bool>> predicate)
        {
            query = query.Where(predicate);
        }

        public QPageInfo QueryPage(int pageNo, int pageSize)
        {
            var all = query.ToList();
            return new QPageInfo { Items = all.Skip((pageNo - 1) * pageSize).Take(pageSize).ToList(), TotalRecords = all.Count };
        }
    }

    public class QPageInfo
    {
        public IList Items { get; set; }
        public int TotalRecords { get; set; }
    }

    public static class CustomerSearchExtensions
    {
        public static List<T> CastToEntities<T>(this IList items)
        {
            return items.Cast<T>().ToList();
        }

        public static DateTime ToDate(this string text)
        {
            return DateTime.Parse(text);
        }

        public static string Merge(this List<string> messages)
        {
            return string.Join(";", messages);
        }
    }

    /// <summary>The member's customer filter conditions (kept in the session).</summary>
    public static class CRMFilter
    {
        public static IDictionary<string, object> Instance
        {
            get
            {
                var session = System.Web.HttpContext.Current.Session;
                var filter = session["CRMFilter"] as IDictionary<string, object>;
                if (filter == null)
                    session["CRMFilter"] = filter = new Dictionary<string, object>();
                return filter;
            }
        }
    }

    /// <summary>The kinds of customer lists (names chosen here).</summary>
    public static class EntityType
    {
        public const string ENTITY_CUSTOMER = "Customer";
        public const string ENTITY_LEADS = "Leads";
        public const string ENTITY_HIDDEN = "Hidden";
    }

    /// <summary>The log of a member's operations, as the site's action log.</summary>
    public static class BucUserLog
    {
        public enum LoginSetSource { lq }

        public enum Operation { operation }

        public static void LoginSetAdd(string userId, long dataId, string name, LoginSetSource source, Operation operation, DateTime time, string message)
        {
            TransactionExecutor.Factory.Repository.Save(new Logs { UserId = long.Parse(userId), UserName = name, LogDate = time, Type = (int)operation, ActionDescription = dataId + " " + message });
        }
    }

    /// <summary>Makes a workbook of the file (a stream or a path).</summary>
    public static class HSSFWorkbookFactory
    {
        public static IWorkbook Create(Stream stream)
        {
            return new HSSFWorkbook(stream);
        }

        public static IWorkbook Create(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return new HSSFWorkbook(stream);
        }
    }

    /// <summary>A new file beside the given one, named after it and the time.</summary>
    public class CommonPathSet
    {
        public string GetNewFileName(string path)
        {
            return Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + Path.GetExtension(path));
        }
    }

    /// <summary>A sheet with its validator from its first data row. Not derivable: no file says what the customer
    /// validators check nor how their rows are saved.</summary>
    public class ConfigValidaterInstance
    {
        public ConfigValidaterInstance(object validater, ISheet sheet, int startIndex)
        {
        }

        public object Args { get; set; }

        public ValidateResult Validate()
        {
            throw new NotSupportedException();
        }

        public void Save()
        {
            throw new NotSupportedException();
        }
    }

    public class ValidateResult
    {
        public bool Success { get; set; }
        public List<string> Data { get; set; }
    }

    public class Importer
    {
        public int col { get; set; }
        public int row { get; set; }
        public ConfigValidaterInstance[] instances { get; set; }
    }

    public class CustomerValidate
    {
    }

    public class CustomerMessageVal
    {
    }
}

namespace MELVABEX.Common
{
    /// <summary>The import's and the site's settings .ListMergeImport reads (values chosen here: the import folder is the templates' `~/excel`).</summary>
    public static class Const
    {
        public static class ImportFile
        {
            public const int StartIndex = 2;
            public const string Sheet_CustomerMsg_Name = "导入提示";
        }

        public static class BespeakStatus
        {
            public const string DictionaryDataKey = "bespeakStatus";
        }
    }

    public static class DictionaryDataKey
    {
        public const string BespeakStatus = "bespeakStatus";
        public const string Customer_Type_Bl = "customer.type";
        public const string Company_Area = "customer.address";
        public const string CustomerOwnership = "customer.ownership";
    }

    public static class SystemConfig
    {
        public static class Config
        {
            public static class Folder { public const string VirFolder = "~/excel"; }
            public static class Admin { public const string Name = "admin"; }
            public static class Contacts { public const string BlacklistFirstName = "黑名单"; }
        }
    }

    namespace Helper
    {
        public static class SystemConfig
        {
            public static class Customer { public const int SameDayShareCount = 10; }
        }
    }

    /// <summary>The import log's styles; where its merged cells' members go no file says.</summary>
    public static class HSSFClass
    {
        public const short BOLDWEIGHT = 700;
        public const short HEIGHT = 10;

        public static ICellStyle CreateCellStyle(IWorkbook workbook)
        {
            return workbook.CreateCellStyle();
        }

        public static void SetMember(SetMemberArgs args)
        {
            throw new NotSupportedException();
        }

        public class SetMemberArgs
        {
            public ISheet Sheet { get; set; }
            public int RowOffset { get; set; }
            public List<int> Columns { get; set; }
            public string Member { get; set; }
            public string StrVal { get; set; }
            public bool Handled { get; set; }
        }
    }
}

namespace Brivenex.QDF.Common.Const
{
    /// <summary>The data owner of a record every member may see (chosen: none, 0).</summary>
    public static class QConst
    {
        public const long DataBelongsToAll = 0;
    }
}
