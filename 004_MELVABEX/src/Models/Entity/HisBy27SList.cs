using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>A customer's change, as CustomerController.SearchImportExport records it on a save: what, when, by whom.</summary>
    public class HisBy27SList : Basic<long>
    {
        public virtual BelongTo BelongTo { get; set; }
        public virtual Customer Customer { get; set; }
        public virtual DateTime Otime { get; set; }
        public virtual BImportType Type { get; set; }
        public virtual User ActionUser { get; set; }
        public virtual string Customer_UID { get; set; }
    }
}
