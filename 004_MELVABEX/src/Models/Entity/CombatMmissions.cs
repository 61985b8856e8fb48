namespace MELVABEX.Models.Entity
{
    /// <summary>A task of a marketing campaign's plan with its cost (see MarketingCampaign.RelevanceAdd).</summary>
    public class CombatMmissions : Basic<long>
    {
        public virtual MarketingCampaign MarketingCampaign { get; set; }
        public virtual decimal? CostMin { get; set; }
    }
}
