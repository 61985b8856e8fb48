using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class CalCategory : Basic<long>
    {
        public virtual string CategoryColor { get; set; }
        public virtual string Name { get; set; }
    }
}
