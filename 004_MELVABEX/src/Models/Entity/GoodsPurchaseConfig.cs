using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class GoodsPurchaseConfig : Basic<long>
    {
        public virtual bool IsLocked { get; set; }

        public virtual bool? AutoStorage { get; set; }
    }
}
