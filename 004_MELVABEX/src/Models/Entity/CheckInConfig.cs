using System;

namespace MELVABEX.Models.Entity
{
    public class CheckInConfig : Basic<long>
    {
        public virtual string WeekDays { get; set; }
        public virtual int ValidStartHour { get; set; }
        public virtual int ValidStartMinute { get; set; }
        public virtual int ValidEndHour { get; set; }
        public virtual int ValidEndMinute { get; set; }
        public virtual int WorkStartHour { get; set; }
        public virtual int WorkStartMinute { get; set; }
        public virtual int WorkEndHour { get; set; }
        public virtual int WorkEndMinute { get; set; }
        public virtual int SignEndHour { get; set; }
        public virtual int SignEndMinute { get; set; }
        public virtual int LeaveHour { get; set; }
        public virtual int LeaveMinute { get; set; }
    }
}
