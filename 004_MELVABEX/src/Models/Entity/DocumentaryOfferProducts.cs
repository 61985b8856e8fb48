using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class DocumentaryOfferProducts : Basic<long>
    {
        public virtual long DocumentaryOffer { get; set; }
    }
}
