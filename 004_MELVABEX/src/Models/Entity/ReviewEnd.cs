namespace MELVABEX.Models.Entity
{
    /// <summary>The end of a bill's review: its ids are bills, shown as their code (FinancialAffairsController.EntityText).</summary>
    public class ReviewEnd : Basic<long>
    {
    }
}
