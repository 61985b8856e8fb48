namespace MELVABEX.Models.Entity
{
    /// <summary>A master table: its name, table and detail table (ProductController.StockManagement).</summary>
    public class MasterDataInfo : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual string Value { get; set; }
        public virtual string DetailValue { get; set; }
    }
}
