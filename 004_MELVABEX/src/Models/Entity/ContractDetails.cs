using System;
using System.Collections.Generic;
using System.Linq;

namespace MELVABEX.Models.Entity
{
    public class ContractDetails : Basic<long>
    {
        public virtual decimal OutNum { get; set; }
        public virtual BillProject BillId { get; set; }
        public virtual Contract Contract { get; set; }
        public virtual Product Product { get; set; }
        public virtual decimal? Money { get; set; }
        public virtual CashFlowStatus? Status { get; set; }
        public virtual DateTime? ExpireAt { get; set; }
        public virtual DateTime? FirstAt { get; set; }
        public virtual int? Remainder { get; set; }
        public virtual int? Total { get; set; }
        public virtual MoneyStatisticsType? MoneyStatisticsType { get; set; }

        /// <summary>
        /// Duplicate check before adding or editing a detail line: 1 when no other line of the same
        /// contract holds the same product, else 0.
        /// </summary>
        public virtual int CheckExists()
        {
            long contractId = Contract == null ? 0 : Contract.Id;
            long productId = Product == null ? 0 : Product.Id;
            long id = Id;
            bool taken = (Repository ?? MELVABEX.Utils.MELVABEXAppContext.GetQueryFactory().NRepository).Queryable<ContractDetails>()
                .Where(d => d.Id != id && d.Contract.Id == contractId && d.Product.Id == productId).Count() > 0;
            return taken ? 0 : 1;
        }
    }
}
