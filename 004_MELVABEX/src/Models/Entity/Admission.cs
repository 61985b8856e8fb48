using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    /// <summary>An admission, with its students and the write-offs against it (FinancialAffairsController.StudentFees).</summary>
    public class Admission : Basic<long>
    {
        public virtual bool IsDelete { get; set; }
        public virtual IList<Student> Student { get; set; }
        public virtual IList<ARAPWriteOff> ArapWriteOff { get; set; }
    }
}
