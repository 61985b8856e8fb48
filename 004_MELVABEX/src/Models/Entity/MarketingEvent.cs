namespace MELVABEX.Models.Entity
{
    /// <summary>An event a market activity is linked to (MarketController.FormPages).</summary>
    public class MarketingEvent : Basic<long>
    {
        public virtual string Title { get; set; }
        public virtual long? EventWith { get; set; }
    }
}
