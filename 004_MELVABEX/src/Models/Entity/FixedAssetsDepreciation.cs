using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class FixedAssetsDepreciation : Basic<long>
    {
        public virtual FixedAssets Assets { get; set; }

        public virtual int? TotalMonth { get; set; }

        public virtual DateTime? StartMonth { get; set; }

        public virtual DateTime? CurMonth { get; set; }

        public virtual decimal? DepreciationValue { get; set; }

        public virtual decimal? TotalValue { get; set; }

        public virtual decimal? CurNetWorth { get; set; }

        public virtual string Type { get; set; }
    }
}
