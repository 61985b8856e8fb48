using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class DailyReport : Basic<long>
    {
        public const string OP_ADD = "DailyReport.OP_ADD";
        public const string OP_SEND = "DailyReport.OP_SEND";
        public virtual string ReportTitle { get; set; }
        public virtual int? CommentTotal { get; set; }
        public virtual long? LatelyCommentBy { get; set; }
        public virtual DateTime? LatelyCommentDate { get; set; }
        public virtual string ReadedBy { get; set; }
        public virtual int? ReadedTotal { get; set; }
        public virtual long? ReportTypeId { get; set; }
        public virtual DateTime? ReportStartDate { get; set; }
        public virtual DateTime? ReportEndDate { get; set; }
    }
}
