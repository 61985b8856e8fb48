using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>An employee (agent) in a channel (MarketController.ChannelAgents).</summary>
    public class EmployeeChannelRel : Basic<long>
    {
        public virtual long Channel { get; set; }
        public virtual long Employee { get; set; }
    }
}
