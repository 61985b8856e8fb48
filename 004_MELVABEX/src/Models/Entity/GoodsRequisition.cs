using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class GoodsRequisition : Basic<long>
    {
        public virtual string No { get; set; }

        public virtual string RequisitionPeople { get; set; }

        public virtual string Process { get; set; }

        public virtual bool Captain { get; set; }

        public virtual string CaptainType { get; set; }

        public virtual int Select { get; set; }

        public virtual DateTime? ConfirmTime { get; set; }

        public virtual DateTime? PlanBackTime { get; set; }

        public virtual DateTime? AffirmTime { get; set; }

        public virtual string AffirmPeople { get; set; }

        public virtual bool IsThird { get; set; }

        public virtual string MessageSelect { get; set; }

        public virtual IList<GoodsRequisitionDetail> GoodsRequisitions { get; set; } = new List<GoodsRequisitionDetail>();
    }
}
