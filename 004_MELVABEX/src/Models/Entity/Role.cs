using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class Role : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual bool IsAvailable { get; set; }
        public virtual bool IsInnerRole { get; set; }
        public virtual string Description { get; set; }
    }
}
