namespace MELVABEX.Models.Entity
{
    /// <summary>An activity's material (MarketController.DynamicRecords).</summary>
    public class ActivityMaterial : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual string Campaign { get; set; }
        public virtual string ActivityFrom { get; set; }
        public virtual string Description { get; set; }
    }
}
