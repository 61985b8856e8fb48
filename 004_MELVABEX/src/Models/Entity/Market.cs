namespace MELVABEX.Models.Entity
{
    /// <summary>A media market (advertising medium) record (MarketController.FormPages).</summary>
    public class Market : Basic<long>
    {
    }
}
