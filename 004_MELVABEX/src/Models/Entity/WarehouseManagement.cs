using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>A warehouse named by the price map of a put-in line.</summary>
    public class WarehouseManagement : Basic<long>
    {
        public virtual string Name { get; set; }
    }
}
