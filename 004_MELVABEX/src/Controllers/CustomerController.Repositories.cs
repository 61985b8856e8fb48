// The repositories, parameters and result helpers CustomerController.OpenSeaBinding calls (pick, release, share, list), over the application's query factory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
    public partial class CustomerController
    {
        private MemberShip curr
        {
            get { return MELVABEXSessionManager.Identity(); }
        }

        private ActionResult JsonResult(SysActionResult ret)
        {
            return ret;
        }

        /// <summary>The object as the site's result writes it (its handlers, none of this result's).</summary>
        private object SerializerJObject(object entity)
        {
            return JArray.Parse(new SysActionResult().ToJsonText(new[] { entity }))[0];
        }

        private SysActionResult SaveNewCustomer(CustomerParam param)
        {
            throw new NotSupportedException();
        }

        private SysActionResult UpdateCustomer(CustomerParam param)
        {
            throw new NotSupportedException();
        }
    }

    public class CustomerParam
    {
        public long? Id { get; set; }

        /// <summary>The list's conditions: property name and the values it may hold (the id, when given).</summary>
        public IDictionary<string, IList<string>> GenFilters()
        {
            var filters = new Dictionary<string, IList<string>>();
            if (Id.HasValue)
                filters.Add("Id", new[] { Id.Value.ToString() });
            return filters;
        }
    }

    public class SharedParam
    {
        public IList<long> ids { get; set; }
        public IList<long> sharedUsers { get; set; }
    }

    public static class GeneralConstants
    {
        /// <summary>The size of a large page (chosen here).</summary>
        public const int BIG_PAGE_SIZE = 1000;
    }

    /// <summary>Data ranges of a right (chosen here: 0, no particular record).</summary>
    public enum DataRangeEnum
    {
        SelfDep6 = 0
    }

    /// <summary>A query's conditions: each property's value, as text, is one of its values.</summary>
    public class RetrieveFromDB<T>
    {
        private readonly IDictionary<string, IList<string>> filters;

        public RetrieveFromDB(IDictionary<string, IList<string>> filters = null)
        {
            this.filters = filters ?? new Dictionary<string, IList<string>>();
        }

        public bool Match(T item)
        {
            return filters.All(f => f.Value.Contains(Convert.ToString(typeof(T).GetProperty(f.Key).GetValue(item))));
        }
    }

    /// <summary>The records of one entity outside the recycle bin.</summary>
    public class EntityRepository<T> where T : Basic<long>
    {
        private List<T> Live()
        {
            return new EntityBiz<T>().FindAll();
        }

        /// <summary>A page (pageNo from 0) of the matching records in the orders' sequence ("property:desc" or "property").</summary>
        public List<T> FindAll(int pageSize, int pageNo, IList<string> orders, RetrieveFromDB<T> retrieve)
        {
            IEnumerable<T> items = Live().Where(retrieve.Match);
            foreach (var order in orders.Reverse())
            {
                var spec = order.Split(':');
                var prop = typeof(T).GetProperty(spec[0]);
                items = spec.Length > 1 && spec[1] == "desc" ? items.OrderByDescending(x => prop.GetValue(x)) : items.OrderBy(x => prop.GetValue(x));
            }
            return items.Skip(pageNo * pageSize).Take(pageSize).ToList();
        }

        public int FindCount(RetrieveFromDB<T> retrieve)
        {
            return Live().Count(retrieve.Match);
        }

        /// <summary>The records the predicate selects; one whose reference the predicate reads is null is not selected (as in a join).</summary>
        public List<T> FindAllByExpression(Func<T, bool> predicate)
        {
            return Live().Where(x => { try { return predicate(x); } catch (NullReferenceException) { return false; } }).ToList();
        }

        public T FindSingle(Func<T, bool> predicate, IList<string> orders)
        {
            return Live().FirstOrDefault(predicate);
        }

        public T Get(long id)
        {
            return new EntityBiz<T>().FindById(id);
        }

        /// <summary>Moves the record to the recycle bin.</summary>
        public void Delete(long id)
        {
            var item = Get(id);
            if (item != null)
                item.MoveToRecycleBin();
        }
    }

    /// <summary>The customers' owner and sharing changes.</summary>
    public class BussinessRepository
    {
        /// <summary>The member takes the customer.</summary>
        public void BandingMyCustomer(long userId, long id)
        {
            var customer = new EntityBiz<Customer>().FindById(id);
            customer.Owner = userId;
            customer.OwnerTime = DateTime.Now;
            customer.Update();
        }

        /// <summary>The member's own customer goes to the public pool.</summary>
        public void UnbandingMyCustomer(long userId, long id)
        {
            var customer = new EntityBiz<Customer>().FindById(id);
            if (customer.Owner == userId)
                customer.MoveToInternational(0);
        }

        /// <summary>The contacts of the customers have no owner any more.</summary>
        public void UnBandingPerson(IList<long> ids)
        {
            foreach (var contact in new EntityBiz<Contacts>().FindAll().Where(c => c.Customer != null && ids.Contains(c.Customer.Id)))
            {
                contact.Belong = null;
                contact.Update();
            }
        }

        public void ShareSeaCustomerToOthers(long id, IList<long> users)
        {
            var customer = new EntityBiz<Customer>().FindById(id);
            customer.ShareCustomerTo(new Dictionary<long, IList<long>> { { id, (customer.ShareTo ?? new List<long>()).Union(users).ToList() } });
        }

        public void RemoveSeaCustomerSharedUser(long id, IList<long> users)
        {
            var customer = new EntityBiz<Customer>().FindById(id);
            customer.ShareCustomerTo(new Dictionary<long, IList<long>> { { id, (customer.ShareTo ?? new List<long>()).Except(users).ToList() } });
        }
    }

    public static class RepositoryFactory
    {
        public static readonly EntityRepository<Customer> CustomerRepository = new EntityRepository<Customer>();
        public static readonly EntityRepository<Contacts> CustomerContactsRepository = new EntityRepository<Contacts>();
        public static readonly EntityRepository<DailySentence> DailySentenceRepository = new EntityRepository<DailySentence>();
        public static readonly BussinessRepository BussinessRepository = new BussinessRepository();
    }
}
