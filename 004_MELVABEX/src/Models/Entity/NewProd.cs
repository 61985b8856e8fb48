namespace MELVABEX.Models.Entity
{
    /// <summary>An item of a building (MarketController.RealEstate's building items).</summary>
    public class NewProd : Basic<long>
    {
    }
}
