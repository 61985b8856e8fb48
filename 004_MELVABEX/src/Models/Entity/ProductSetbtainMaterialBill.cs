namespace MELVABEX.Models.Entity
{
    /// <summary>The tie of a material batch to its outbound bill (ProductController.GetOutBillByMaterialBill/SaveOutBillByMaterialBill).</summary>
    public class ProductSetbtainMaterialBill : Basic<long>
    {
        public virtual string BatchNo { get; set; }
        public virtual long BatchId { get; set; }
        public virtual long FromStatus { get; set; }
        public virtual long State { get; set; }
        public virtual string Remark { get; set; }
        public virtual string Del { get; set; }
    }
}
