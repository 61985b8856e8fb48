using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class MaterialsCoupon : Basic<long>
    {
        public virtual string CouponNumber { get; set; }
        public virtual string CouponName { get; set; }
    }
}
