using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    /// <summary>A receipt number taken by a receipt (FinancialAffairsController.StudentFees).</summary>
    public class ReceiptDetail : Basic<long>
    {
        public virtual string ReceiptNumber { get; set; }
    }
}
