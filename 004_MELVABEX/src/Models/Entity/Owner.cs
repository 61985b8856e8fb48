namespace MELVABEX.Models.Entity
{
    /// <summary>An owner of the real-estate pieces (MarketController.RealEstate).</summary>
    public class Owner : Basic<long>
    {
    }
}
