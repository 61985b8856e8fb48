namespace MELVABEX.Models.Entity
{
    /// <summary>A province a market survey is made in (MarketController.17).</summary>
    public class SysProvince : Basic<long>
    {
    }
}
