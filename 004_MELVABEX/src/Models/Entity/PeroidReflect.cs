using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    /// <summary>The instalments (分期缴费) of a plan of pay (FinancialAffairsController.StudentFees).</summary>
    public class PeroidReflect : Basic<long>
    {
        public virtual bool? IsReceiveStage { get; set; }
    }
}
