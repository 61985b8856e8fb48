using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class FixedAssetsScrap : Basic<long>
    {
        public virtual FixedAssets Assets { get; set; }

        public virtual string BillNo { get; set; }

        public virtual Group Dept { get; set; }

        public virtual int? State { get; set; }
    }
}
