using System;

namespace MELVABEX.Models.Entity
{
    public class Notify : Basic<long>
    {
        public virtual long? ResumeId { get; set; }
        public virtual long? Type { get; set; }
    }
}
