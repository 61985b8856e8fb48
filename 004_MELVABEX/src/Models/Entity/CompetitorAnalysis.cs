namespace MELVABEX.Models.Entity
{
    /// <summary>A competitor company analysis (MarketController.16).</summary>
    public class CompetitorAnalysis : Basic<long>
    {
    }
}
