using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class MaterialsUse : Basic<long>
    {
        public virtual long MaterialsId { get; set; }
        public virtual int Num { get; set; }
        public virtual long CustomerId { get; set; }
        public virtual long? PostBy { get; set; }
    }
}
