namespace MELVABEX.Models.Entity
{
    /// <summary>An action on a record, with its tables and ids (ProductController.StockManagement).</summary>
    public class HistoryAction : Basic<long>
    {
        public virtual string ActionNo { get; set; }
        public virtual string MasterDataTableName { get; set; }
        public virtual string DataDetailtableName { get; set; }
        public virtual long? MasterDataId { get; set; }
        public virtual decimal DataDetailId { get; set; }
        public virtual User EditBy { get; set; }
    }
}
