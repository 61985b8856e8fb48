using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    /// <summary>A template of payment notices; Category 47 is the charge items' (FinancialAffairsController.StudentFees).</summary>
    public class PayNoticeTemplate : Basic<long>
    {
        public virtual int Category { get; set; }
    }
}
