namespace MELVABEX.Models.Entity
{
    /// <summary>A market tool (市场工具) of the tools list (MarketController.MarketSurveys).</summary>
    public class MarketWorking : Basic<long>
    {
    }
}
