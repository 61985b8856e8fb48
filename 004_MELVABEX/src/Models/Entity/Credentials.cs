using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class Credentials : Basic<long>
    {
        public virtual string Name { get; set; }
    }
}
