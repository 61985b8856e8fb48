using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class FixedAssetsDepreciation : Basic<long>
    {
        public virtual FixedAssets Assets { get; set; }
    }
}
