using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class SalesOpportunities : Basic<long>
    {
        public virtual long? OpportunitiesFollow { get; set; }
        public virtual string Title { get; set; }
        public virtual long Customer { get; set; }
        public virtual DateTime? DiscoverDate { get; set; }
        public virtual DateTime? ExpectSigningDate { get; set; }
        public virtual long State { get; set; }
        public virtual long? MarketActivity { get; set; }
        public virtual DateTime? UpdateTime { get; set; }
        public virtual long? CustomerSource { get; set; }
        public virtual long? FromId { get; set; }
    }
}
