using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    /// <summary>A work flow of a business type, its state and examiner (FinancialAffairsController.StudentFees).</summary>
    public class WorkFlow : Basic<long>
    {
        public virtual string BusinessType { get; set; }
        public virtual string FlowState { get; set; }
        public virtual string ExamName { get; set; }
    }
}
