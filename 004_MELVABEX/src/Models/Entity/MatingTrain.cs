namespace MELVABEX.Models.Entity
{
    /// <summary>A matching-training line of a marketing campaign (see MarketingCampaign.RelevanceAdd).</summary>
    public class MatingTrain : Basic<long>
    {
        public virtual MarketingCampaign MarketingCampaign { get; set; }
    }
}
