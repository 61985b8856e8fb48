namespace MELVABEX.Models.Entity
{
    /// <summary>A kind of record: its number and its master and detail tables (ProductController.StockManagement).</summary>
    public class RecordConfig : Basic<long>
    {
        public virtual string RecordNo { get; set; }
        public virtual string MasterTableName { get; set; }
        public virtual string DetailTableName { get; set; }
    }
}
