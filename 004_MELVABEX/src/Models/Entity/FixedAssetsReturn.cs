using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class FixedAssetsReturn : FixedAssetsSlip
    {
        public virtual string Address { get; set; }
        public virtual DateTime? ReturnTime { get; set; }
    }
}
