using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    /// <summary>A product line of a purchase order.</summary>
    public class PurchaseOrderProducts : Basic<long>
    {
        public virtual long OrderId { get; set; }
        public virtual int Count { get; set; }
        public virtual long ProductId { get; set; }
        public virtual string ProductNo { get; set; }
        public virtual string ProductName { get; set; }
        public virtual string ProductSku { get; set; }
        public virtual string Unit { get; set; }
        public virtual long StorageId { get; set; }
        public virtual decimal Number { get; set; }
        public virtual decimal Money { get; set; }
        public virtual decimal noOfDelivered { get; set; }
        public virtual decimal Discount { get; set; }
        public virtual string Standard { get; set; }
        public virtual decimal? Price { get; set; }
        public virtual decimal? DiscountRate { get; set; }
        public virtual decimal? DiscountMoney { get; set; }
        public virtual decimal? TaxRate { get; set; }
        public virtual decimal? TaxMonry { get; set; }
        public virtual decimal? PutStorageNumber { get; set; }
    }
}
