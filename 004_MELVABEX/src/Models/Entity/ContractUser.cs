namespace MELVABEX.Models.Entity
{
    /// <summary>A member of a contract (FinancialAffairsController.ContractsAndCollections).</summary>
    public class ContractUser : Basic<long>
    {
        public virtual Contract Contract { get; set; }
        public virtual User User { get; set; }
    }
}
