using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class GoodsInventory : Basic<long>
    {
        public virtual string Type { get; set; }

        public virtual string GoodsNo { get; set; }

        public virtual string Name { get; set; }

        public virtual string Specification { get; set; }

        public virtual string Unit { get; set; }

        public virtual int? FirstNumber { get; set; }

        public virtual int? LastNumber { get; set; }

        public class Query : MELVABEX.Utils.HqlQuery<GoodsInventory, Query>
        {
        }
    }
}
