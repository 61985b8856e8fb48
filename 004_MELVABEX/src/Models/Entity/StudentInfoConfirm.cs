using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    /// <summary>A student's confirmation of his information (FinancialAffairsController.StudentFees).</summary>
    public class StudentInfoConfirm : Basic<long>
    {
        public virtual long StudentId { get; set; }
        public virtual long InputWho { get; set; }
        public virtual string Notes { get; set; }
        public virtual long SheetState { get; set; }
        public virtual DateTime? InputDate { get; set; }
        public virtual string Title { get; set; }
        public virtual string CheckIDNumber { get; set; }
        public virtual string CheckRegistrationNo { get; set; }
        public virtual int CheckSex { get; set; }
        public virtual string RealEthnic { get; set; }
        public virtual string CheckCountry { get; set; }
        public virtual string RealNation { get; set; }
        public virtual string CheckNativePlace1 { get; set; }
        public virtual string CheckNativePlace2 { get; set; }
        public virtual string CheckBirthday { get; set; }
    }
}
