namespace MELVABEX.Models.Entity
{
    /// <summary>Whose agents the agent list shows (OK: all of the market's, for an administrator).</summary>
    public enum EntireAgentStatus { OK }
}
