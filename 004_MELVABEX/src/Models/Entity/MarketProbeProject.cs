namespace MELVABEX.Models.Entity
{
    /// <summary>A market probe project (MarketController.16).</summary>
    public class MarketProbeProject : Basic<long>
    {
    }
}
