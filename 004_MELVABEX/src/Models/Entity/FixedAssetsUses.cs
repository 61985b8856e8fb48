using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class FixedAssetsUses : Basic<long>
    {
        public virtual string Address { get; set; }

        public virtual FixedAssets Assets { get; set; }

        public virtual User AssignBy { get; set; }

        public virtual string BillNo { get; set; }

        public virtual string ReMark { get; set; }

        public virtual int? State { get; set; }

        public virtual DateTime? UsesTime { get; set; }
    }
}
