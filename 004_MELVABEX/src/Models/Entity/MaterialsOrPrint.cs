using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class MaterialsOrPrint : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual long? SupliersId { get; set; }
        public virtual string Company { get; set; }
    }
}
