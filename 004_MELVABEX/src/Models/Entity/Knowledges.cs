using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class Knowledges : Basic<long>
    {
        public virtual string Title { get; set; }
        public virtual long CategoryId { get; set; }
    }
}
