using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class FixedAssetsType : Basic<long>
    {
        public virtual string Name { get; set; }

        public virtual FixedAssetsType Parent { get; set; }

        public virtual string Code { get; set; }

        public virtual string No { get; set; }

        public virtual long? ParentId { get; set; }

        public virtual string Remark { get; set; }
    }
}
