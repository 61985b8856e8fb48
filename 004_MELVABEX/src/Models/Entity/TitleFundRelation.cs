namespace MELVABEX.Models.Entity
{
    /// <summary>A bill title's relation to an asset account: its ids are shown as the account's name (FinancialAffairsController.EntityText).</summary>
    public class TitleFundRelation : Basic<long>
    {
    }
}
