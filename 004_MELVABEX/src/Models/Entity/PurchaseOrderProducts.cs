using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    /// <summary>A product line of a purchase order.</summary>
    public class PurchaseOrderProducts : Basic<long>
    {
        public virtual long OrderId { get; set; }
    }
}
