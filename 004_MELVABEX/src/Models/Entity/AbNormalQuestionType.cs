using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    /// <summary>A question type of an abnormal note (FinancialAffairsController.StudentFees).</summary>
    public class AbNormalQuestionType : Basic<long>
    {
        public virtual int Status { get; set; }
    }
}
