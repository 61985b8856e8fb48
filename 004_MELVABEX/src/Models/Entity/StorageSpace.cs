using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    /// <summary>A space (location) inside a warehouse.</summary>
    public class StorageSpace : Basic<long>
    {
        public virtual long StorageId { get; set; }
        public virtual string No { get; set; }
        public virtual string Name { get; set; }
        /// <summary>The keeper of the space, who books its stock bills.</summary>
        public virtual User Keeper { get; set; }
    }
}
