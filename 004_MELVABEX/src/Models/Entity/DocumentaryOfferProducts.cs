using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class DocumentaryOfferProducts : Basic<long>
    {
        public virtual long DocumentaryOffer { get; set; }
        public virtual long? Category { get; set; }
        public virtual long? Product { get; set; }
        public virtual long? Provider { get; set; }
        public virtual string Supplies { get; set; }
        public virtual decimal? SuppliesCount { get; set; }
        public virtual decimal? UnitPrice { get; set; }
    }
}
