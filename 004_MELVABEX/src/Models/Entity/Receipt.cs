using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    /// <summary>A receipt (收据) of a student's payment (FinancialAffairsController.StudentFees).</summary>
    public class Receipt : Basic<long>
    {
        public virtual int PlanOfPayType { get; set; }
        public virtual string StudentId { get; set; }
        public virtual decimal Amounts { get; set; }
        public virtual DateTime? ChargeDate { get; set; }
        public virtual DateTime? ExpireDate { get; set; }
        public virtual long ChargeWho { get; set; }
        public virtual int ReceiptNo { get; set; }
        public virtual int ChargeState { get; set; }
        public virtual string ReceiptNumber { get; set; }
        public virtual long PayName { get; set; }
        public virtual IList<ReceiptDetail> ReceiptDetail { get; set; }
    }
}
