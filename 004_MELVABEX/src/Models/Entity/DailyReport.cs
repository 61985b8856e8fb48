using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class DailyReport : Basic<long>
    {
        public virtual string ReportTitle { get; set; }
        public virtual int? CommentTotal { get; set; }
    }
}
