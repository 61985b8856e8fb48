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
        public virtual string UserName { get { return AddEmpName; } }
        public virtual DateTime Time { get { return AddTime.GetValueOrDefault(); } }
        public virtual string TodayWorkAmount { get; set; }
        public virtual string TodayWorkPlan { get; set; }
        public virtual string TodayWorkPian { get; set; }
        public virtual string TomorrowWorkPlan { get; set; }
        public virtual string WorkWaring { get; set; }
        public virtual string ReadMark { get; set; }
        public virtual int? State { get; set; }
        public virtual DateTime? UpdateTime { get; set; }
        public enum E { Id, UserName, Time, TodayWorkAmount, TomorrowWorkPlan, State, ReadMark }
    }
}
