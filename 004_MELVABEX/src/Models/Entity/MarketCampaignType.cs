namespace MELVABEX.Models.Entity
{
    /// <summary>A type of marketing campaign (MarketController.FormPages).</summary>
    public class MarketCampaignType : Basic<long>
    {
        public virtual string Name { get; set; }
    }
}
