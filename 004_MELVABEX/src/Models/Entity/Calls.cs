using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class Calls : Basic<long>
    {
        public virtual string CallsMobile { get; set; }
    }
}
