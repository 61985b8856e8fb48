namespace MELVABEX.Models.Entity
{
    /// <summary>A household (property or garage) of the real-estate pieces with its contract number (MarketController.RealEstate).</summary>
    public class HouseHold : Basic<long>
    {
        public virtual string ContractNum { get; set; }
    }
}
