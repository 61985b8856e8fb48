using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class FixedAssetsDepConfig : Basic<long>
    {
        public virtual string Code { get; set; }

        public virtual string Name { get; set; }

        public virtual int? Year { get; set; }

        public virtual int? Month { get; set; }

        public virtual string Remark { get; set; }

        public virtual int? RowVersion { get; set; }
    }
}
