namespace MELVABEX.Models.Entity
{
    /// <summary>A bill title's expense item: its ids are dictionary entries, shown as their text (FinancialAffairsController.EntityText).</summary>
    public class TitleExpenses : Basic<long>
    {
    }
}
