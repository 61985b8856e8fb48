using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class PurchaseDetail : Basic<long>
    {
        public virtual long enquiryId { get; set; }
        public virtual decimal marketPrice { get; set; }
        public virtual decimal money { get; set; }
        public virtual decimal number { get; set; }
        public virtual decimal price { get; set; }
        public virtual long productId { get; set; }
        public virtual string productName { get; set; }
        public virtual string productNo { get; set; }
        public virtual string productSku { get; set; }
        public virtual string remarks { get; set; }
        public virtual string standard { get; set; }
        public virtual string unit { get; set; }
        public virtual string units { get; set; }
    }
}
