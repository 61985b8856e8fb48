using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class FixedAssetsUse : Basic<long>
    {
        public virtual FixedAssets Assets { get; set; }

        public virtual string Number { get; set; }

        public virtual int? State { get; set; }

        public virtual DateTime? LeaveData { get; set; }

        public virtual string NewDept { get; set; }

        public virtual string NewReason { get; set; }

        public virtual string NewPlace { get; set; }

        public virtual string OldDept { get; set; }

        public virtual string OldReason { get; set; }

        public virtual string OldPlace { get; set; }

        public virtual string Pic { get; set; }

        public virtual string NewStute { get; set; }

        public virtual string ReMark { get; set; }
    }
}
