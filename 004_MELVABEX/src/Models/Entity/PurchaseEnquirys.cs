using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class PurchaseEnquirys : Basic<long>
    {
        public virtual long? ContactsId { get; set; }
        public virtual string ContactsName { get; set; }
        public virtual string EnquiryBatch { get; set; }
        public virtual string EnquiryTag { get; set; }
        public virtual DateTime? EnquiryTime { get; set; }
        public virtual decimal Preferential { get; set; }
        public virtual string Remarks { get; set; }
        public virtual long? SupplyId { get; set; }
        public virtual string SupplyName { get; set; }
        public virtual decimal TaxPosition { get; set; }
        public virtual decimal TaxRate { get; set; }
        public virtual decimal Total { get; set; }
        public virtual decimal TotalMoney { get; set; }
        public virtual Project Project { get; set; }
        public virtual User Member { get; set; }
        public virtual User CheckMan { get; set; }
        public virtual DateTime? BizDate { get; set; }
        public virtual bool? EntireOrder { get; set; }
        public virtual int? State { get; set; }
    }
}
