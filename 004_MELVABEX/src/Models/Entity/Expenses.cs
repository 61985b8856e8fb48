namespace MELVABEX.Models.Entity
{
    /// <summary>An expense of a contract under audit (FinancialAffairsController.19).</summary>
    public class Expenses : Basic<long>
    {
        public virtual Contract Audit { get; set; }
    }
}
