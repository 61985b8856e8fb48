using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class Brand : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual string CategoryIds { get; set; }
    }
}
