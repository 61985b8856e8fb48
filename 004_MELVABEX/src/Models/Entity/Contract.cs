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
        public virtual Bill Bill { get; set; }
        public RowState RowState;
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
        public virtual bool? IsMyContractPosted { get; set; }
        public virtual long? Clue { get; set; }
        // The real-estate contract's household, owner, prices and attachment (MarketController.RealEstate).
        public virtual decimal? HouseholdId { get; set; }
        public virtual string HouseholdName { get; set; }
        public virtual string CustomerName { get; set; }
        public virtual decimal? OwnerId { get; set; }
        public virtual string OwnerName { get; set; }
        public virtual string Remarks { get; set; }
        public virtual decimal? Area { get; set; }
        public virtual decimal? Price { get; set; }
        public virtual decimal? Offerprice { get; set; }
        public virtual decimal? ReducePrice { get; set; }
        public virtual decimal? NetDiscount { get; set; }
        public virtual decimal? AttachmentVersion { get; set; }
        public virtual string AttachmentContract { get; set; }
        public virtual decimal? AttachmentStatus { get; set; }
        public virtual string Code { get; set; }
        public virtual int? Type { get; set; }
        public virtual string AClassSortCode { get; set; }
        public virtual int? ClearAccountsType { get; set; }
        public virtual int? HasValue { get; set; }
        public virtual Quotation Quotation { get; set; }
        public virtual ContractUser ContractUser { get; set; }
        public virtual ContractStatus? Status { get; set; }
        public virtual ContractApprovalStatus? ApprovalStatus { get; set; }
        public virtual bool? Finished { get; set; }
        public virtual User Member { get; set; }
        public virtual User Auditor { get; set; }

        // Not stored: the detail lines and receivables/payables posted with the contract, and those taken off.
        public List<ContractDetails> ContractDetailsList;
        public List<ContractDetails> ContractDetailsDelList;
        public List<ARAP> ArapList;
        public List<long> ArapDelList;

        /// <summary>Saves the posted related records under this contract: detail lines, payment plan, new receivables/payables.</summary>
        public virtual void RelevanceAdd()
        {
            var repository = GetRepository();
            foreach (var line in ContractDetailsList ?? new List<ContractDetails>())
            {
                line.Contract = this;
                if (line.Id > 0) repository.Update(line);
                else { line.AddTime = DateTime.Now; repository.Save(line); }
            }
            foreach (var plan in PlanOfPayList)
            {
                plan.Id = 0;
                plan.Contract = Id;
                plan.AddTime = DateTime.Now;
                repository.Save(plan);
            }
            foreach (var arap in ArapList ?? new List<ARAP>())
            {
                arap.Contract = this;
                repository.Save(arap);
            }
        }

        /// <summary>Deletes the detail lines and receivables/payables taken off the contract, and its stored payment plan (the posted one replaces it).</summary>
        public virtual void RelevanceDel()
        {
            var repository = GetRepository();
            long id = Id;
            foreach (var line in ContractDetailsDelList ?? new List<ContractDetails>())
            {
                var stored = repository.FindById(typeof(ContractDetails), line.Id) as ContractDetails;
                if (stored != null && stored.Contract != null && stored.Contract.Id == id) repository.Delete(stored);
            }
            foreach (var arapId in ArapDelList ?? new List<long>())
            {
                var stored = repository.FindById(typeof(ARAP), arapId) as ARAP;
                if (stored != null && stored.Contract != null && stored.Contract.Id == id) repository.Delete(stored);
            }
            foreach (var plan in repository.Queryable<PlanOfPay>().Where(p => p.Contract == id).ToList())
            {
                repository.Delete(plan);
            }
        }

        /// <summary>Marks the customer's quotations outside the recycle bin as signed while the customer has a contract outside it.</summary>
        public virtual void DocumentarryOfferIsSignUpdate()
        {
            if (Customer == null || Customer.Id <= 0) return;
            var repository = GetRepository();
            long customerId = Customer.Id, id = Id;
            bool signed = !InRecycleBin || repository.Queryable<Contract>().Where(c => c.Customer.Id == customerId && c.Id != id && !c.InRecycleBin).Count() > 0;
            foreach (var offer in repository.Queryable<DocumentaryOffer>().Where(o => o.Customer.Id == customerId && !o.InRecycleBin).ToList())
            {
                offer.IsSign = signed;
                repository.Update(offer);
            }
        }

        /// <summary>Refreshes the customer's first signing date (see CustomerSignUpdateBySql).</summary>
        public virtual void CustomerSignDateUpdate()
        {
            CustomerSignUpdateBySql(null);
        }

        public virtual void CustomerSignUpdateBySql()
        {
            CustomerSignUpdateBySql(null);
        }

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
