namespace MELVABEX.Models.Entity
{
    /// <summary>An invoice chosen for a receivable or an expense (FinancialAffairsController.ArapLedger).</summary>
    public class InvoiceARAP : Basic<long>
    {
        public virtual ARAP ARAP { get; set; }
        public virtual Expenses EXP { get; set; }
    }
}
