using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class SalesOpportunities : Basic<long>
    {
        public virtual string Title { get; set; }
        public virtual long Customer { get; set; }
        public virtual DateTime? DiscoverDate { get; set; }
        public virtual DateTime? ExpectSigningDate { get; set; }
        public virtual long State { get; set; }
    }
}
