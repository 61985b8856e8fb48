using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class FixedAssetsUses : FixedAssetsSlip
    {
        public virtual string Address { get; set; }
        public virtual User AssignBy { get; set; }
        public virtual DateTime? UsesTime { get; set; }
    }
}
