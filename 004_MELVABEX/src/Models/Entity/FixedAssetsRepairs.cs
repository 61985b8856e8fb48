using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class FixedAssetsRepairs : Basic<long>
    {
        public virtual FixedAssets Assets { get; set; }

        public virtual string BillNo { get; set; }

        public virtual string Description { get; set; }

        public virtual DateTime? EndTime { get; set; }

        public virtual User InCharge { get; set; }

        public virtual string ReMark { get; set; }

        public virtual int? State { get; set; }

        public virtual string Tel { get; set; }
    }
}
