using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class StorageInventory : Basic<long>
    {
        public virtual decimal RealityOut { get; set; }
        public virtual decimal Stock { get; set; }
        public virtual long StorageId { get; set; }
        public virtual string StorageName { get; set; }
        public virtual StorageInventorySN SN { get; set; }
        public virtual User Maker { get; set; }
        public virtual long? SID { get; set; }
        public virtual bool RecycleBin { get; set; }
        public virtual decimal AccountNumber { get; set; }
        public virtual string ActionBy { get; set; }
        public virtual DateTime? ActionTime { get; set; }
        public virtual string BatchNo { get; set; }
        public virtual int CheckState { get; set; }
        public virtual decimal Differences { get; set; }
        public virtual string InventoryNo { get; set; }
        public virtual string ProductCategory { get; set; }
        public virtual long ProductId { get; set; }
        public virtual string ProductName { get; set; }
        public virtual string ProductNo { get; set; }
        public virtual decimal Quantity { get; set; }
        public virtual decimal RealNumber { get; set; }
        public virtual string Remark { get; set; }
        public virtual string Standard { get; set; }
        public virtual string Units { get; set; }
        /// <summary>A finished count (ProductController.StockManagement); false for a planned one.</summary>
        public virtual bool IsDeleted { get; set; }
    }
}
