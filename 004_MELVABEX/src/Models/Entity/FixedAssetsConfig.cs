using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class FixedAssetsConfig : Basic<long>
    {
        public virtual long? AssetsId { get; set; }
    }
}
