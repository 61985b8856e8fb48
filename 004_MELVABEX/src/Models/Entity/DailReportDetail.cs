using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class DailReportDetail : Basic<long>
    {
        public virtual long? AddEmpId { get; set; }

        public virtual string AddEmpName { get; set; }

        public virtual string Content { get; set; }

        public virtual long? DailyReportId { get; set; }

        public virtual string FlowersEgg { get; set; }

        public virtual int? FlowersEggNum { get; set; }

        public virtual string TodayWorkDone { get; set; }
        public virtual long? ParentId { get; set; }
    }
}
