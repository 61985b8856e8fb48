using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class Customer : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual long? Owner { get; set; }
        public virtual DateTime? OwnerTime { get; set; }
        public virtual int OwnerType { get; set; }
        public virtual int? State { get; set; }
        public virtual IList<long> ShareTo { get; set; }
        public virtual DateTime? FirstSign { get; set; }
        public virtual DateTime? LastVisit { get; set; }
    }
}
