namespace MELVABEX.Models.Entity
{
    /// <summary>A unit of the real-estate pieces with its prices (MarketController.RealEstate).</summary>
    public class Stb : Basic<long>
    {
        public virtual string Remarks { get; set; }
        public virtual decimal? RentalPricing { get; set; }
        public virtual decimal? SellPricing { get; set; }
    }
}
