namespace MELVABEX.Models.Entity
{
    /// <summary>A market tool (市场工具) of the tools list (MarketController.17).</summary>
    public class MarketWorking : Basic<long>
    {
    }
}
