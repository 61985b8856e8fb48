using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class DocumentaryOffer : Basic<long>
    {
        public virtual string Title { get; set; }
        public virtual Customer Customer { get; set; }
        public virtual DateTime? OfferDate { get; set; }
        public virtual int CommentCount { get; set; }
        public virtual long? DocumentaryEmployee { get; set; }
    }
}
