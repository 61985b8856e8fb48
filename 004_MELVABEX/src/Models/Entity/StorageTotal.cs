using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    /// <summary>Stock of one product in one storage, with its cost.</summary>
    public class StorageTotal : Basic<long>
    {
        public virtual long ProductId { get; set; }
        public virtual long StorageId { get; set; }
        public virtual decimal Inventory { get; set; }
        public virtual decimal CostMony { get; set; }
        public virtual long? SpaceId { get; set; }
    }
}
