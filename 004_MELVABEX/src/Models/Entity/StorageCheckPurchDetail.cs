using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>A stock-taking's check row per inventory line (ProductController.BillSaveHandlers).</summary>
    public class StorageCheckPurchDetail : Basic<long>
    {
        public virtual long SID { get; set; }
        public virtual long COID { get; set; }
        public virtual DateTime CheckTime { get; set; }
        public virtual User Checker { get; set; }
        public virtual bool CheckState { get; set; }
    }
}
