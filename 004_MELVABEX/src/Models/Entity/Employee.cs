using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>A channel's employee (MarketController.ChannelAgents).</summary>
    public class Employee : Basic<long>
    {
        public virtual string Name { get; set; }
    }
}
