using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class FixedAssetsScrap : Basic<long>
    {
        public virtual FixedAssets Assets { get; set; }

        public virtual string BillNo { get; set; }

        public virtual Group Dept { get; set; }

        public virtual int? State { get; set; }

        public virtual string Number { get; set; }

        public virtual DateTime? ScrapTime { get; set; }

        public virtual decimal? ScrapRate { get; set; }

        public virtual decimal? Qualitative { get; set; }

        public virtual bool? iCloud { get; set; }

        public virtual string Pic { get; set; }

        public virtual string ReMark { get; set; }

        public virtual bool? Result { get; set; }
    }
}
