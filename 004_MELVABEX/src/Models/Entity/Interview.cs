using System;

namespace MELVABEX.Models.Entity
{
    public class Interview : Basic<long>
    {
        public virtual long? ResumeId { get; set; }
        public virtual int? Score { get; set; }
    }
}
