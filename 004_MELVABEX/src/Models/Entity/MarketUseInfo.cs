using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>A use record of market materials (MarketController.MarketUseInfo): user, customer, contact, the customers it served (ids, comma-separated).</summary>
    public class MarketUseInfo : Basic<long>
    {
        public virtual long? User { get; set; }
        public virtual long? Customer { get; set; }
        public virtual long? Contacts { get; set; }
        public virtual string Customers { get; set; }
    }
}
