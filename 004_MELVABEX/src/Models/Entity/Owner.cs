namespace MELVABEX.Models.Entity
{
    /// <summary>An owner of the real-estate pieces (MarketController.30).</summary>
    public class Owner : Basic<long>
    {
    }
}
