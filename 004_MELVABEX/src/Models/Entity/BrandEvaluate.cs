namespace MELVABEX.Models.Entity
{
    /// <summary>An advertising medium evaluation (MarketController.16).</summary>
    public class BrandEvaluate : Basic<long>
    {
    }
}
