namespace MELVABEX.Models.Entity
{
    /// <summary>A media market (advertising medium) record (MarketController.16).</summary>
    public class Market : Basic<long>
    {
    }
}
