using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class AdvertisingMaterials : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual long? ContentFormat { get; set; }
        public virtual long? MaterialType { get; set; }
        public virtual string MediaType { get; set; }
        public virtual long? Holidays { get; set; }
    }
}
