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
        // The opportunity page (MarketController.24): its source and status codes and its sales owner.
        public virtual string Source { get; set; }
        public virtual string Status { get; set; }
        public virtual long? SaleOwner { get; set; }
        /// <summary>The cancel reason (a look-up entry's id) and its text (MarketController.22).</summary>
        public virtual long? Cancel { get; set; }
        public virtual string CancelStr { get; set; }
    }
}
