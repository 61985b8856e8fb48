using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>A counted line of a stock-taking with its profit or loss (ProductController.BillSaveHandlers).</summary>
    public class StorageCheckDetails : Basic<long>
    {
        public virtual decimal Flat { get; set; }
        public virtual decimal Profit { get; set; }
        public virtual decimal Loss { get; set; }
        public virtual StorageInventory SIDDetailss { get; set; }
        public virtual StorageCheckPurchDetail PurchId { get; set; }
    }
}
