using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class FixedAssetsType : Basic<long>
    {
        public virtual string Name { get; set; }

        public virtual FixedAssetsType Parent { get; set; }
    }
}
