using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class MaterialsGiftUse : Basic<long>
    {
        public virtual long GiftId { get; set; }
        public virtual int Num { get; set; }
        public virtual long CustomerId { get; set; }
    }
}
