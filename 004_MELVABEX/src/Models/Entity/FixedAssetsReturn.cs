using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class FixedAssetsReturn : Basic<long>
    {
        public virtual string Address { get; set; }

        public virtual FixedAssets Assets { get; set; }

        public virtual string BillNo { get; set; }

        public virtual string ReMark { get; set; }

        public virtual DateTime? ReturnTime { get; set; }

        public virtual int? State { get; set; }
    }
}
