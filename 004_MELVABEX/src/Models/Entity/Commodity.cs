namespace MELVABEX.Models.Entity
{
    /// <summary>The product an opportunity is about (MarketController.DynamicRecords).</summary>
    public class Commodity : Basic<long>
    {
        public virtual string Name { get; set; }
    }
}
