using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class Articles : Basic<long>
    {
        public virtual string Title { get; set; }
    }
}
