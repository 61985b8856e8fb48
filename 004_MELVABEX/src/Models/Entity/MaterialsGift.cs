using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class MaterialsGift : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual long? SupliersId { get; set; }
    }
}
