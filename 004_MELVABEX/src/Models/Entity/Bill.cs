using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class Bill : Basic<long>
    {
        public virtual string BillCode { get; set; }
        public virtual User Creator { get; set; }
        public virtual DateTime? CreateDate { get; set; }
        public virtual long? CustomId { get; set; }
        public virtual string YuQiFeilv { get; set; }
        public virtual ReceiptsBill ReceiptsBill { get; set; }
        public virtual decimal? BillAmount { get; set; }
        public virtual long? Type { get; set; }
        public virtual DateTime? BillDate { get; set; }
        public virtual decimal? BillDebit { get; set; }
        public virtual decimal? BillCredit { get; set; }
        public virtual long? Contract { get; set; }
        public virtual long? PitchType { get; set; }
        public RowState RowState;

        // Not stored: the bill's project lines shown with its detail (BillDetail).
        public virtual List<BillProject> BillProjectList { get { return shownProjects; } }
        private List<BillProject> shownProjects = new List<BillProject>();
    }
}
