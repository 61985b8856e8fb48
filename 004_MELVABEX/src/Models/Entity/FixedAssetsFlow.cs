using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class FixedAssetsFlow : Basic<long>
    {
        public virtual FixedAssets Assets { get; set; }

        public virtual string BusinessType { get; set; }
    }
}
