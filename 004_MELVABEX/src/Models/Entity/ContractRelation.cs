namespace MELVABEX.Models.Entity
{
    /// <summary>A bill's relation to a contract: its ids are shown as the contract's number (FinancialAffairsController.EntityText).</summary>
    public class ContractRelation : Basic<long>
    {
    }
}
