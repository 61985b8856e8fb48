using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    /// <summary>Stock of one product in one storage, with its cost.</summary>
    public class StorageTotal : Basic<long>
    {
        public virtual long ProductId { get; set; }
        public virtual long StorageId { get; set; }
        public virtual decimal Inventory { get; set; }
        public virtual decimal CostMony { get; set; }
        public virtual long? SpaceId { get; set; }
        /// <summary>A stored batch (ProductController.StockManagement): its code, product, out bill, state; IsDeleted marks it not editable.</summary>
        public virtual string GroupCode { get; set; }
        public virtual string ProductName { get; set; }
        public virtual string ProductNo { get; set; }
        public virtual string Standard { get; set; }
        public virtual string Units { get; set; }
        public virtual int CheckState { get; set; }
        public virtual long OutId { get; set; }
        public virtual string OutNo { get; set; }
        public virtual bool IsDeleted { get; set; }
    }
}
