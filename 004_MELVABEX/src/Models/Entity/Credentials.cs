using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class Credentials : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual long? CustomerId { get; set; }
        /// <summary>The user whose data the credentials count as (the data authority reads it).</summary>
        public virtual long? AuthID { get; set; }
    }
}
