namespace MELVABEX.Models.Entity
{
    /// <summary>A contract's submission state (the market dashboard counts the submitted ones; the value is chosen).</summary>
    public enum ContractStatus
    {
        Submitted = 1
    }
}
