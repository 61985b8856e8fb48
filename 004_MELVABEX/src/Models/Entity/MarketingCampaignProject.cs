namespace MELVABEX.Models.Entity
{
    /// <summary>A project of a marketing campaign (MarketController.FormPages).</summary>
    public class MarketingCampaignProject : Basic<long>
    {
        public virtual string Name { get; set; }
    }
}
