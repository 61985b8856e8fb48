namespace MELVABEX.Models.Entity
{
    /// <summary>A certificate of the real-estate pieces under its project (MarketController.RealEstate).</summary>
    public class Certificate : Basic<long>
    {
        public virtual long? ParentId { get; set; }
    }
}
