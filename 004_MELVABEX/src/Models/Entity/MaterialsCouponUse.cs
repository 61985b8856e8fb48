using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class MaterialsCouponUse : Basic<long>
    {
        public virtual long CouponId { get; set; }
        public virtual int Num { get; set; }
        public virtual long? User_Id { get; set; }
    }
}
