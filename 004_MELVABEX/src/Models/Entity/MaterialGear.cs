namespace MELVABEX.Models.Entity
{
    /// <summary>A material-gear line of a marketing campaign (see MarketingCampaign.RelevanceAdd).</summary>
    public class MaterialGear : Basic<long>
    {
        public virtual MarketingCampaign MarketingCampaign { get; set; }
    }
}
