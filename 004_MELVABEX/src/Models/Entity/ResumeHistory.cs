using System;

namespace MELVABEX.Models.Entity
{
    public class ResumeHistory : Basic<long>
    {
        public virtual long? ResumeId { get; set; }
        public virtual DateTime? Date { get; set; }
        public virtual string Remark { get; set; }
    }
}
