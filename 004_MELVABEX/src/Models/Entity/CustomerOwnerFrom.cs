namespace MELVABEX.Models.Entity
{
    /// <summary>How a customer came to its owner (the lists filter on it).</summary>
    public enum CustomerOwnerFrom
    {
        MANUAL = 0,
    }
}
