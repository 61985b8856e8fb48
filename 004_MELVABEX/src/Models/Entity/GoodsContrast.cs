using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>A goods cross-reference: the special price its goods are valued at (ProductController.BillSaveHandlers).</summary>
    public class GoodsContrast : Basic<long>
    {
        public virtual long AccountNumber { get; set; }
    }
}
