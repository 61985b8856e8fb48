using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class GoodsStorage : Basic<long>
    {
        public virtual string BillNo { get; set; }

        public virtual string Name { get; set; }

        public virtual int? Type { get; set; }
    }
}
