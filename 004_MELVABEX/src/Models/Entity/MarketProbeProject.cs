namespace MELVABEX.Models.Entity
{
    /// <summary>A market probe project (MarketController.FormPages).</summary>
    public class MarketProbeProject : Basic<long>
    {
    }
}
