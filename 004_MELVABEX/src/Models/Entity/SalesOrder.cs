using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class SalesOrder : Basic<long>
    {
        public virtual decimal? TotalPrice { get; set; }
        public virtual decimal? PayMoney { get; set; }
        public virtual string Name { get; set; }
        public virtual int? Status { get; set; }
        public virtual Customer Customer { get; set; }
        public virtual Customer OriginalCustomer { get; set; }
        public virtual Contacts Contact { get; set; }
        public virtual User ChargeBy { get; set; }
        public virtual decimal? Charges { get; set; }
        public virtual decimal? Result { get; set; }
        public virtual DateTime? ApprovingTime { get; set; }
        public virtual DateTime? VisitTime { get; set; }
        public virtual DateTime? ReserveTime { get; set; }
        public virtual string EvaluateStatus { get; set; }
        public virtual int? EvaluateR { get; set; }
        public virtual int? EvaluateI { get; set; }
    }
}
