namespace MELVABEX.Models.Entity
{
    /// <summary>A quotation (报价单) of a project (FinancialAffairsController.ContractsAndCollections).</summary>
    public class Quotation : Basic<long>
    {
        public virtual Project Project { get; set; }
        public virtual int? HasValue { get; set; }
        public virtual User QuotationUser { get; set; }
        public virtual string QuotationNo { get; set; }
    }
}
