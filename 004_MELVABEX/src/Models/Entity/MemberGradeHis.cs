using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>A customer's member grade over a period (CustomerController.SearchImportExport records it when the grade changes).</summary>
    public class MemberGradeHis : Basic<long>
    {
        public virtual MemberGrade MemberGrade { get; set; }
        public virtual Customer Customer { get; set; }
        public virtual DateTime StartTime { get; set; }
        public virtual DateTime EndTime { get; set; }
    }
}
