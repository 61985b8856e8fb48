using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class CarInsure : Basic<long>
    {
        public virtual Car Car { get; set; }

        public virtual string InsuranceCompany { get; set; }
    }
}
