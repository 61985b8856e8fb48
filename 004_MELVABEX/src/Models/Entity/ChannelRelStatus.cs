namespace MELVABEX.Models.Entity
{
    /// <summary>The state of an agent's relation to a channel, as its history records it (no file names the values).</summary>
    public enum ChannelRelStatus { }
}
