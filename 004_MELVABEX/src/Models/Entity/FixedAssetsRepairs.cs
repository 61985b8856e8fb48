using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class FixedAssetsRepairs : FixedAssetsSlip
    {
        public virtual string Description { get; set; }
        public virtual DateTime? EndTime { get; set; }
        public virtual User InCharge { get; set; }
        public virtual string Tel { get; set; }
    }
}
