namespace MELVABEX.Models.Entity
{
    /// <summary>An advertising medium evaluation (MarketController.FormPages).</summary>
    public class BrandEvaluate : Basic<long>
    {
    }
}
