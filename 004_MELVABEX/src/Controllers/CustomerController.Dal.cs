// The data access, search parameters and JSON answers CustomerController.AssignPhoneDynamics calls (customer lists, assignment, phones, activity), over the application's query factory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using FluentValidation;
using FluentValidation.Results;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    public partial class CustomerController
    {
        private static readonly CustomerDal dalCustomer = new CustomerDal();
        private static readonly ContactsDal dalContacts = new ContactsDal();
        private static readonly TaskDal dalTask = new TaskDal();
        private static readonly RecordsOf<SalesOpportunities> dalSalesOpportunities = new RecordsOf<SalesOpportunities>((x, c) => x.Customer == c);
        private static readonly RecordsOf<DocumentaryOffer> dalDocumentaryOffer = new RecordsOf<DocumentaryOffer>((x, c) => x.Customer != null && x.Customer.Id == c);
        private static readonly RecordsOf<Contract> dalContract = new RecordsOf<Contract>((x, c) => x.Customer != null && x.Customer.Id == c);
        private static readonly RecordsOf<AccountBook> dalAccountBook = new RecordsOf<AccountBook>((x, c) => x.CustomId == c);
        private static readonly RecordsOf<Calendars> dalCalender = new RecordsOf<Calendars>((x, c) => x.CustomerId == c);
        private static readonly RecordsOf<Calls> dalCalls = new RecordsOf<Calls>((x, c) => x.Cid == c);
        private static readonly RecordsOf<FollowUp> dalFollowUp = new RecordsOf<FollowUp>((x, c) => x.CustomerId == c);
        private static readonly RecordsOf<CusServices> dalCusServices = new RecordsOf<CusServices>((x, c) => x.CustomerId == c);
        private static readonly RecordsOf<Complaints> dalComplaints = new RecordsOf<Complaints>((x, c) => x.CustomerId == c);
        private static readonly CredentialsDal dalCredentials = new CredentialsDal();

        private User CurrentUser
        {
            get { return MELVABEXSessionManager.Identity().Current; }
        }

        /// <summary>Runs the work; a failure's message, else the message the work left, comes back in msg.</summary>
        private bool ajaxExecute(object request, Action<object> work, out string msg)
        {
            msg = null;
            try
            {
                work(request);
                return true;
            }
            catch (Exception e)
            {
                msg = e.Message;
                return false;
            }
        }

        private ActionResult TableJson<T>(IList<T> rows, int total)
        {
            return ToJson(true, "", "", new { total = total, rows = rows }, j => j.OnParseProp += IgnoreCustomerLinks);
        }

        private JsonResult TableJson<T>(IList<T> rows)
        {
            return Json(new { total = rows.Count, rows = rows }, JsonRequestBehavior.AllowGet);
        }

        private JsonResult TableList<T>(IList<T> rows)
        {
            return TableJson(rows);
        }

        private JsonResult AlertJson(string msg)
        {
            return Json(new { msg = msg }, JsonRequestBehavior.AllowGet);
        }

        private JsonResult SuccessJson()
        {
            return Json(new { success = true }, JsonRequestBehavior.AllowGet);
        }
    }

    public class SearchRequest
    {
        public int page { get; set; }
        public int rows { get; set; }
    }

    /// <summary>A page of customers by name; AssignCondition 1: only those in no assignment.</summary>
    public class CustomerSearch : SearchRequest
    {
        public string Name { get; set; }
        public int AssignCondition { get; set; }
    }

    public class AssignContactsSearch : CustomerSearch
    {
    }

    public class PagedList<T>
    {
        public IList<T> Data { get; set; }
        public int Total { get; set; }

        public PagedList(IEnumerable<T> items, SearchRequest search)
        {
            var all = items.ToList();
            Total = all.Count;
            Data = search.rows > 0 ? all.Skip(Math.Max(search.page - 1, 0) * search.rows).Take(search.rows).ToList() : all;
        }
    }

    public static class DateFormat
    {
        public const string Time = "HH:mm:ss";
    }

    public enum CredentialsTarget
    {
        CustomerTo
    }

    /// <summary>The records of a customer (outside the recycle bin).</summary>
    public class RecordsOf<T> where T : Basic<long>
    {
        private readonly Func<T, long, bool> of;

        public RecordsOf(Func<T, long, bool> of)
        {
            this.of = of;
        }

        public List<T> GetListByCustomerId(long cid)
        {
            return new EntityBiz<T>().FindAll().Where(x => of(x, cid)).ToList();
        }
    }

    public class CredentialsDal
    {
        public List<Credentials> GetListBySource(CredentialsTarget target, long cid)
        {
            return new RecordsOf<Credentials>((x, c) => x.CustomerId == c).GetListByCustomerId(cid);
        }
    }

    public class CustomerDal
    {
        public PagedList<Customer> Search(CustomerSearch search)
        {
            var assigned = new EntityBiz<AssignTask>().FindAll().Where(t => t.CustomerId.HasValue).Select(t => t.CustomerId.Value).ToList();
            return new PagedList<Customer>(new EntityBiz<Customer>().FindAll()
                .Where(c => string.IsNullOrEmpty(search.Name) || (c.Name ?? "").Contains(search.Name))
                .Where(c => search.AssignCondition != 1 || !assigned.Contains(c.Id)).OrderBy(c => c.Id), search);
        }

        public Customer GetById(long cid)
        {
            return new EntityBiz<Customer>().FindById(cid);
        }

        /// <summary>The customer is assigned to a member.</summary>
        public bool IsInTask(long? id)
        {
            return new EntityBiz<AssignTask>().FindAll().Any(t => t.CustomerId == id);
        }

        /// <summary>The customer is in the private pool (小金库), which nothing stores: none is.</summary>
        public bool IsInPrivate(long? id)
        {
            return false;
        }

        public void Delete(long? id, long userId)
        {
            new EntityBiz<Customer>().FindById(id).MoveToRecycleBin();
        }

        public List<CustomerPhone> GetPhoneList(long cid)
        {
            return new EntityBiz<CustomerPhone>().FindAll().Where(p => p.ParentId == cid).ToList();
        }

        /// <summary>The stored phone, or a new one for an id not stored (0).</summary>
        public CustomerPhone GetPhoneById(long id)
        {
            return new EntityBiz<CustomerPhone>().FindById(id) ?? new CustomerPhone();
        }

        public bool UpdatePhone(CustomerPhone phone)
        {
            new EntityBiz<CustomerPhone>().SaveOrUpdate(phone);
            return true;
        }

        public void DeletePhone(long id)
        {
            GetPhoneById(id).MoveToRecycleBin();
        }
    }

    public class ContactsDal
    {
        public List<Contacts> GetListByCustomerId(long cid)
        {
            return new RecordsOf<Contacts>((x, c) => x.Customer != null && x.Customer.Id == c).GetListByCustomerId(cid);
        }

        /// <summary>A page of contacts by name; AssignCondition 1: only those in no assignment.</summary>
        public PagedList<Contacts> AssignSearch(AssignContactsSearch search)
        {
            var assigned = new EntityBiz<AssignTask>().FindAll().Where(t => t.ContactsId.HasValue).Select(t => t.ContactsId.Value).ToList();
            return new PagedList<Contacts>(new EntityBiz<Contacts>().FindAll()
                .Where(c => string.IsNullOrEmpty(search.Name) || (c.Name ?? "").Contains(search.Name))
                .Where(c => search.AssignCondition != 1 || !assigned.Contains(c.Id)).OrderBy(c => c.Id), search);
        }
    }

    /// <summary>The customers and contacts assigned to members (one AssignTask each).</summary>
    public class TaskDal
    {
        private static List<AssignTask> Of(long uid)
        {
            return new EntityBiz<AssignTask>().FindAll().Where(t => t.UserId == uid).ToList();
        }

        private static void Add(IEnumerable<long> ids, long uid, Func<AssignTask, long?> key, Action<AssignTask, long> set)
        {
            var factory = MELVABEXAppContext.GetQueryFactory();
            var had = Of(uid).Select(key).ToList();
            foreach (var id in ids.Where(i => !had.Contains(i)).Distinct())
            {
                var task = new AssignTask { UserId = uid, AddTime = DateTime.Now };
                set(task, id);
                factory.Repository.Save(task);
            }
            factory.Repository.SubmitChange();
        }

        public void AddByCustomer(List<long> ids, long uid)
        {
            Add(ids, uid, t => t.CustomerId, (t, id) => t.CustomerId = id);
        }

        public void AddByContact(List<long> ids, long uid)
        {
            Add(ids, uid, t => t.ContactsId, (t, id) => t.ContactsId = id);
        }

        /// <summary>How many of the customers the member already has.</summary>
        public int GetAssignCustomerQty(List<long> ids, long uid)
        {
            return Of(uid).Count(t => t.CustomerId.HasValue && ids.Contains(t.CustomerId.Value));
        }

        public int GetAssignContactQty(List<long> ids, long uid)
        {
            return Of(uid).Count(t => t.ContactsId.HasValue && ids.Contains(t.ContactsId.Value));
        }
    }

    public class CustomerPhoneValidator : AbstractValidator<CustomerPhone>
    {
        public CustomerPhoneValidator()
        {
            RuleFor(p => p.Number).NotEmpty();
        }
    }

    public static class ValidationFailureExtensions
    {
        /// <summary>The failures' messages, one a line.</summary>
        public static string ConverToModelStateErr(this IList<ValidationFailure> errors)
        {
            return string.Join("\n", errors.Select(e => e.ErrorMessage));
        }
    }
}

namespace MELVABEX.Utility
{
    public static class Utils
    {
        /// <summary>Copies the source's properties named in fields (comma separated) onto the target.</summary>
        public static void EntityCopy(object source, object target, string fields)
        {
            var names = fields.Split(',');
            foreach (var prop in source.GetType().GetProperties().Where(p => p.CanWrite && names.Contains(p.Name)))
                prop.SetValue(target, prop.GetValue(source));
        }
    }
}
