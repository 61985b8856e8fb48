using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>A channel (agent) a user belongs to (MarketController.ChannelAgents).</summary>
    public class Channel : Basic<long>
    {
        /// <summary>The channel's name and its security text (MarketController.FormPages).</summary>
        public virtual string FullName { get; set; }
        public virtual string Security { get; set; }

        /// <summary>No file tells what channel a member's special channel maps to: answers the program's error.</summary>
        public static long SpecialUser(long channel, long userId) { throw new System.NotSupportedException(); }
    }
}
