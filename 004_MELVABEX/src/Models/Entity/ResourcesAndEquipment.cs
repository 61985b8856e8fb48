namespace MELVABEX.Models.Entity
{
    /// <summary>A resource or equipment line of a marketing campaign (see MarketingCampaign.RelevanceAdd).</summary>
    public class ResourcesAndEquipment : Basic<long>
    {
        public virtual MarketingCampaign MarketingCampaign { get; set; }
    }
}
