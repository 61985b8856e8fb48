namespace MELVABEX.Models.Entity
{
    /// <summary>A file attached to a purchase order.</summary>
    public class PurchaseOrderUpload : Basic<long>
    {
        public virtual PurchaseOrder OrderInfo { get; set; }
        public virtual string Name { get; set; }
        public virtual string FileExt { get; set; }
        public virtual string FilePath { get; set; }
    }
}
