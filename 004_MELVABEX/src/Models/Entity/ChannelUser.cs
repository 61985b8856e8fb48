using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>A channel manager: the user who manages channels (MarketController.ChannelAgents).</summary>
    public class ChannelUser : Basic<long>
    {
        public virtual long User { get; set; }
    }
}
