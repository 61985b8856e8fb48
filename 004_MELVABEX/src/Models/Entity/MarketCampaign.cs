using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>A marketing campaign's planned and actual dates (the start-up task MarketCampaignUpdate fills the actual ones).</summary>
    public class MarketCampaign : Basic<long>
    {
        public virtual DateTime? PlannedStartTime { get; set; }
        public virtual DateTime? PlannedEndTime { get; set; }
        public virtual DateTime? ActualStartTime { get; set; }
        public virtual DateTime? ActualEndTime { get; set; }
    }
}
