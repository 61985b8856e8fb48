using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class StorageCheck : Basic<long>
    {
        public virtual decimal AccountNumber { get; set; }
        public virtual string ActionBy { get; set; }
        public virtual string ActionByGroup { get; set; }
        public virtual DateTime? ActionTime { get; set; }
        public virtual decimal Differences { get; set; }
        public virtual int Flat { get; set; }
        public virtual string GroupCode { get; set; }
        public virtual string InventoryName { get; set; }
        public virtual string InventoryNo { get; set; }
        public virtual decimal Loss { get; set; }
        public virtual decimal ProductNumber { get; set; }
        public virtual decimal Profit { get; set; }
        public virtual decimal RealNumber { get; set; }
    }
}
