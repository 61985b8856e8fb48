using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    /// <summary>A note of an abnormal payment and how it was tackled (FinancialAffairsController.StudentFees).</summary>
    public class AbnormalNotes : Basic<long>
    {
        public virtual long? Opinion { get; set; }
        public virtual int Status { get; set; }
        public virtual long TackleState { get; set; }
        public virtual long TackleWho { get; set; }
        public virtual string TackleStateName { get; set; }
        public virtual IList<AbNormalQuestionType> Type { get; set; }
    }
}
