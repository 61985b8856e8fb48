namespace MELVABEX.Models.Entity
{
    /// <summary>A province a market survey is made in (MarketController.MarketSurveys).</summary>
    public class SysProvince : Basic<long>
    {
    }
}
