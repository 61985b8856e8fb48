namespace MELVABEX.Models.Entity
{
    /// <summary>An item of a building (MarketController.30's building items).</summary>
    public class NewProd : Basic<long>
    {
    }
}
