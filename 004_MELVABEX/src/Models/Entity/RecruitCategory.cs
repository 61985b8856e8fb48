using System;

namespace MELVABEX.Models.Entity
{
    public class RecruitCategory : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual int? Number { get; set; }
        public virtual long? RecruitmentId { get; set; }
        public virtual long? pId { get; set; }
    }
}
