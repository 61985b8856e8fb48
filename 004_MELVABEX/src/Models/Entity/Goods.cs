using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class Goods : Basic<long>
    {
        public virtual string GoodsNo { get; set; }

        public virtual int? InventoryQuantity { get; set; }

        public virtual int? LastNumber { get; set; }

        public virtual string Name { get; set; }

        public virtual string Specification { get; set; }

        public virtual long? TypeId { get; set; }

        public virtual string Unit { get; set; }

        public virtual string IntroCode { get; set; }

        public virtual string Encoder { get; set; }

        public virtual int? Quantity { get; set; }

        public virtual string Type { get; set; }

        public virtual int? State { get; set; }

        public class Query : MELVABEX.Utils.HqlQuery<Goods, Query>
        {
        }
    }
}
