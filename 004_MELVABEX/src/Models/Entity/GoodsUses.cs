using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class GoodsUses : Basic<long>
    {
        public virtual string BillNo { get; set; }

        public virtual string GoodsNo { get; set; }

        public virtual string Name { get; set; }

        public virtual int? Number { get; set; }

        public virtual string ReMark { get; set; }

        public virtual int? State { get; set; }

        public virtual int? Type { get; set; }

        public virtual DateTime? UsesTime { get; set; }
    }
}
