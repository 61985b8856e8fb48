namespace MELVABEX.Models.Entity
{
    /// <summary>A loyal customer (忠诚客户) hung on a quotation (FinancialAffairsController.ContractsAndCollections).</summary>
    public class Faithful : Basic<long>
    {
        public virtual Quotation QuotationLonger { get; set; }
    }
}
