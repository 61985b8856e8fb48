using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>A task of a customer's market representative (the market dashboard counts the open ones).</summary>
    public class CustomerTask : Basic<long>
    {
        public virtual User MarketRepUser { get; set; }
        public virtual MELVABEX.Utils.TaskStatus Status { get; set; }
        public virtual string Name { get; set; }
    }
}
