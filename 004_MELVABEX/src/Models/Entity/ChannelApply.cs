using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>An application for a channel (MarketController.ChannelAgents).</summary>
    public class ChannelApply : Basic<long>
    {
        public virtual ApplyStatus Status { get; set; }
        public virtual long ChannelId { get; set; }
    }
}
