using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class RoleDataAuth : Basic<long>
    {
        public virtual DataAuthModal DataAuthModal { get; set; }
        public virtual IList<long> Users { get; set; }
        public virtual IList<long> Groups { get; set; }
        public virtual IList<long> Posts { get; set; }
    }
}
