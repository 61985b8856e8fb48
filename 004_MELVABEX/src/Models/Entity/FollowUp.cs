using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class FollowUp : Basic<long>
    {
        public virtual string Theme { get; set; }
    }
}
