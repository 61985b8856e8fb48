using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class BookType : Basic<long>
    {
        public virtual string BookName { get; set; }

        public virtual long? ParentId { get; set; }

        public virtual int? Sort { get; set; }
    }
}
