namespace MELVABEX.Models.Entity
{
    /// <summary>A channel application's state (Check: under review; the value is chosen).</summary>
    public enum ApplyStatus { Check = 1 }
}
