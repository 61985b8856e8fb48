using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class Calendars : Basic<long>
    {
        public const string OP_SEND = "Calendars.OP_SEND";
        public virtual string Subject { get; set; }
        public virtual string Category { get; set; }
        public virtual long? CategoryId { get; set; }
        public virtual string Color { get; set; }
        public virtual string Completion { get; set; }
        public virtual string PriorityType { get; set; }
        public virtual string Attendees { get; set; }
        public virtual string AttendeeNames { get; set; }
        public virtual User Performer { get; set; }
        public virtual DateTime? StartTime { get; set; }
        public virtual DateTime? EndTime { get; set; }
        public virtual Attachmet Attachment { get; set; }
        public virtual string OtherAttendeeNames { get; set; }
        public virtual bool IsAllDayEvent { get; set; }
        public virtual string CustomName { get; set; }
        /// <summary>The customer of the appointment (CustomerController.AssignPhoneDynamics's activity).</summary>
        public virtual long? CustomerId { get; set; }
    }
}
