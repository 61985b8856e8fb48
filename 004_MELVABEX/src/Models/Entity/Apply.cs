using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    /// <summary>An application state of a write-off (FinancialAffairsController.StudentFees).</summary>
    public class Apply : Basic<long>
    {
        public virtual string Value { get; set; }
        public virtual bool Finish { get; set; }
    }
}
