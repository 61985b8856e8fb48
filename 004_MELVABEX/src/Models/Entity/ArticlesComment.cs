using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class ArticlesComment : Basic<long>
    {
        public virtual long? ArticlesId { get; set; }

        public virtual long? EmpId { get; set; }

        public virtual string Content { get; set; }
    }
}
