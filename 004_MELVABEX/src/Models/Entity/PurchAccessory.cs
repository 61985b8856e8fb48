using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>A settlement line of a purchase order (ProductController.BillSaveHandlers).</summary>
    public class PurchAccessory : Basic<long>
    {
        public virtual PurchaseOrder PurchaseOrder { get; set; }
        public virtual decimal Total { get; set; }
    }
}
