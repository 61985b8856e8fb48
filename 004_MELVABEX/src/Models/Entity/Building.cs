namespace MELVABEX.Models.Entity
{
    /// <summary>A building or garage of the real-estate pieces (MarketController.RealEstate).</summary>
    public class Building : Basic<long>
    {
    }
}
