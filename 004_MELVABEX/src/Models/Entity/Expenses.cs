namespace MELVABEX.Models.Entity
{
    /// <summary>An expense of a contract under audit (FinancialAffairsController.ArapLedger).</summary>
    public class Expenses : Basic<long>
    {
        public virtual Contract Audit { get; set; }
    }
}
