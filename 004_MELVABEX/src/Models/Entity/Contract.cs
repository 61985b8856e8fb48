using System;
using System.Collections.Generic;
using System.Linq;
using Brivenex.QDF.IDAL;

namespace MELVABEX.Models.Entity
{
    public class Contract : Basic<long>
    {
        public virtual long? MySignPersion { get; set; }
        public virtual string ContractName { get; set; }
        public virtual string ContractNum { get; set; }
        public virtual DateTime? SignAContractDate { get; set; }
        public virtual decimal? Amount { get; set; }
        public virtual Customer Customer { get; set; }
        public virtual DateTime? StartDate { get; set; }
        public virtual DateTime? EndDate { get; set; }
        public virtual long State { get; set; }
        public virtual long CurrentStage { get; set; }
        public virtual string CustomerType { get; set; }
        public virtual decimal? ARMoney { get; set; }
        public virtual bool? Expire { get; set; }
        public virtual DateTime? ExpireAt { get; set; }

        // Not stored: the contract's payment plan as listed with it.
        public virtual List<PlanOfPay> PlanOfPayList { get { return shownPlans; } }
        private List<PlanOfPay> shownPlans = new List<PlanOfPay>();
        public virtual long? MarketingCampaign { get; set; }
        public virtual long? MarketActivity { get; set; }

        /// <summary>Refreshes the customer's first signing date from its contracts outside the recycle bin.</summary>
        public virtual void CustomerSignUpdateBySql(IRepository repository)
        {
            repository = repository ?? Repository ?? MELVABEX.Utils.MELVABEXAppContext.GetQueryFactory().NRepository;
            if (Customer == null || repository == null) return;
            long customerId = Customer.Id;
            var dates = repository.Queryable<Contract>().Where(c => c.Customer.Id == customerId && !c.InRecycleBin).ToList()
                .Where(c => c.SignAContractDate != null).Select(c => c.SignAContractDate.Value).ToList();
            var customer = repository.Queryable<Customer>().Where(c => c.Id == customerId).FirstOrDefault();
            if (customer == null) return;
            customer.FirstSign = dates.Count == 0 ? (DateTime?)null : dates.Min();
            repository.Update(customer);
        }
    }
}
