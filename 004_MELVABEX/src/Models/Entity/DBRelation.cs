namespace MELVABEX.Models.Entity
{
    /// <summary>A table referencing a master table's field (ProductController.StockManagement's delete check).</summary>
    public class DBRelation : Basic<long>
    {
        public virtual string SelfMasterTableName { get; set; }
        public virtual string SelfFieldName { get; set; }
        public virtual string ReferencedCodeTableName { get; set; }
        public virtual string ReferencedFieldName { get; set; }
    }
}
