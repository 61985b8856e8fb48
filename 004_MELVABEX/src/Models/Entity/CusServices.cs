using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class CusServices : Basic<long>
    {
        public virtual string Title { get; set; }
    }
}
