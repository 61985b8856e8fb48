namespace MELVABEX.Models.Entity
{
    /// <summary>A purchase order's dispatch: its product, logistics company and waybill, products and stored records counted.</summary>
    public class DispatchInfo : Basic<long>
    {
        public virtual string ProductCode { get; set; }
        public virtual string logistics { get; set; }
        public virtual string ExpressCode { get; set; }
        public virtual int? ProductCount { get; set; }
        public virtual int? StorageRecordCount { get; set; }
    }
}
