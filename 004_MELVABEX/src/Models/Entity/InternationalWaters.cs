using System;
using System.Collections.Generic;
using System.Linq;

namespace MELVABEX.Models.Entity
{
    /// <summary>
    /// A customer's entry in the public pool (国际区/公海): the owner it had before it was released, and
    /// the owner's application to extend the signing deadline (State: 1 applied, 2 refused, 3 approved).
    /// One entry per customer; picking the customer or signing a contract ends it.
    /// </summary>
    public class InternationalWaters : Basic<long>
    {
        public virtual Customer Customer { get; set; }
        public virtual long? FormerOwner { get; set; }
        public virtual int State { get; set; }
        public virtual long? Operator { get; set; }
        public virtual string Remark { get; set; }
        public virtual DateTime? OperateTime { get; set; }

        /// <summary>The entry of the customer, made (not yet saved) when it has none.</summary>
        protected virtual InternationalWaters EntryOf(Customer customer)
        {
            var entry = GetRepository().Queryable<InternationalWaters>().Where(w => w.Customer.Id == customer.Id).ToList().FirstOrDefault();
            return entry ?? new InternationalWaters { Customer = customer, FormerOwner = customer.Owner, AddTime = DateTime.Now };
        }

        /// <summary>
        /// Gives the pool customers of ids to ownerId: the protection count starts again and the pool
        /// entry ends. Customers that have an owner are left alone.
        /// </summary>
        public virtual void Pick(long operatorId, long ownerId, string state, IList<long> ids)
        {
            var repository = GetRepository();
            foreach (var id in ids ?? new List<long>())
            {
                var customer = repository.FindById(typeof(Customer), id) as Customer;
                if (customer == null || customer.Owner != null) continue;
                var entry = EntryOf(customer);
                customer.Owner = ownerId;
                customer.OwnerTime = DateTime.Now;
                customer.IwCountTime = DateTime.Now;
                repository.Update(customer);
                if (entry.Id != 0) repository.Delete(entry);
            }
        }

        /// <summary>
        /// Gives the customers of ids (every pool customer with an entry when resetAll) back to the owner
        /// they had before the release, or to ownerId when given, restarts their protection count moved
        /// on by protectDays; their entry records who did it and why.
        /// </summary>
        public virtual void Reset(long operatorId, int? protectDays, string state, IList<long> ids, long? ownerId, bool resetAll)
        {
            var repository = GetRepository();
            var customers = resetAll
                ? repository.Queryable<InternationalWaters>().ToList().Select(w => w.Customer).Where(c => c != null && c.Owner == null).ToList()
                : (ids ?? new List<long>()).Select(id => repository.FindById(typeof(Customer), id) as Customer).Where(c => c != null).ToList();
            foreach (var customer in customers)
            {
                var entry = EntryOf(customer);
                var owner = ownerId ?? entry.FormerOwner ?? customer.Owner;
                if (owner == null) continue;
                customer.Owner = owner;
                customer.OwnerTime = DateTime.Now;
                customer.IwCountTime = DateTime.Now.AddDays(protectDays ?? 0);
                repository.Update(customer);
                if (entry.Id == 0) continue;
                entry.Operator = operatorId;
                entry.Remark = state;
                entry.OperateTime = DateTime.Now;
                repository.Update(entry);
            }
        }

        /// <summary>Records the state of the signing-deadline application of the customers of ids.</summary>
        public virtual void SetState(int state, long operatorId, string remark, IList<long> ids)
        {
            var repository = GetRepository();
            foreach (var id in ids ?? new List<long>())
            {
                var customer = repository.FindById(typeof(Customer), id) as Customer;
                if (customer == null) continue;
                var entry = EntryOf(customer);
                entry.State = state;
                entry.Operator = operatorId;
                entry.Remark = remark;
                entry.OperateTime = DateTime.Now;
                repository.SaveOrUpdate(entry);
            }
        }
    }
}
