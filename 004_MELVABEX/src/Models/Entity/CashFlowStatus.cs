namespace MELVABEX.Models.Entity
{
    /// <summary>The state of a contract's product line; the contract timer disables the lines of ended contracts.</summary>
    public enum CashFlowStatus
    {
        Disable = 0,
    }
}
