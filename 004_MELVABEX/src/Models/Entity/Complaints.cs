using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class Complaints : Basic<long>
    {
        public virtual string Ttirle { get; set; }
    }
}
