using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>A past relation of an agent to a channel (MarketController.ChannelAgents).</summary>
    public class ChannelRelHis : Basic<long>
    {
    }
}
