using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class Contacts : Basic<long>
    {
        public virtual string Name { get; set; }
    }
}
