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
        /// <summary>The campaign, activity and customer (ids) a feedback is of, when it was last saved, whether it signed (1; MarketController.FormPages).</summary>
        public virtual long? MarketingCampaign { get; set; }
        public virtual long? MarketActivity { get; set; }
        public virtual long? Customer { get; set; }
        public virtual DateTime? ModifyDateTime { get; set; }
        public virtual int? Signing { get; set; }

        // Not stored: sub-feedback as posted.
        public IList<MarketProbeFeedback> Children;
    }
}
