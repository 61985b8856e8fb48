using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>A customer activity log line: the customers (ids, comma-separated), the log type, its text and the record it tells of.</summary>
    public class CustomerLog : Basic<long>
    {
        public virtual string CustomerIds { get; set; }
        public virtual int Type { get; set; }
        public virtual string Desc { get; set; }
        public virtual long LinkId { get; set; }
    }
}
