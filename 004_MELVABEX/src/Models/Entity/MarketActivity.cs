using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class MarketActivity : Basic<long>
    {
        public virtual string ActivityTheme { get; set; }
        public virtual long? MarketingCampaignId { get; set; }
        public virtual long? State { get; set; }
        public virtual long? Type { get; set; }
        public virtual int? SalesOpportunitiesCount { get; set; }
        public virtual int? ContractCount { get; set; }
        public virtual decimal? ContractAmount { get; set; }
    }
}
