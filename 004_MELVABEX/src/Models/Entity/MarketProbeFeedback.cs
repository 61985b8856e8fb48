using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class MarketProbeFeedback : Basic<long>
    {
        public virtual string Title { get; set; }
        public virtual long? MarketingCampaignId { get; set; }
        public virtual long? State { get; set; }
        public virtual long? Level { get; set; }
        public virtual MarketProbe Probe { get; set; }

        // Not stored: sub-feedback as posted.
        public IList<MarketProbeFeedback> Children;
    }
}
