namespace MELVABEX.Models.Entity
{
    /// <summary>The start of a bill's review: its ids are dictionary entries, shown as their text (FinancialAffairsController.EntityText).</summary>
    public class ReviewStartup : Basic<long>
    {
    }
}
