namespace MELVABEX.Models.Entity
{
    /// <summary>A contract's approval state (the market dashboard counts them; the values are chosen).</summary>
    public enum ContractApprovalStatus
    {
        Waiting = 1,
        Passed = 2
    }
}
