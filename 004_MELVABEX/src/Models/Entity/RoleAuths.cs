using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class RoleAuths : Basic<long>
    {
        public virtual long Role { get; set; }
        public virtual long Module { get; set; }
        public virtual long Auth { get; set; }
        public virtual RoleDataAuth RoleDataAuth { get; set; }
    }
}
