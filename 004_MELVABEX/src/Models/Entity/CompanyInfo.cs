using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class CompanyInfo : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual string CompanyName { get; set; }
        public virtual string ShortName { get; set; }
    }
}
