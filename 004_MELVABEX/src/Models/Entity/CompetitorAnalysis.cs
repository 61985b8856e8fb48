namespace MELVABEX.Models.Entity
{
    /// <summary>A competitor company analysis (MarketController.FormPages).</summary>
    public class CompetitorAnalysis : Basic<long>
    {
    }
}
