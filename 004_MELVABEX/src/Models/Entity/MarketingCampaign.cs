using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class MarketingCampaign : Basic<long>
    {
        public virtual string CampaignTheme { get; set; }
        public virtual string AudienceTargetGroup { get; set; }
        public virtual string PromotionalProducts { get; set; }
        public virtual long? State { get; set; }
        public virtual decimal? ActualSales { get; set; }
    }
}
