using System;

namespace MELVABEX.Models.Entity
{
    public class MemberGrade : Basic<long>
    {
        public virtual int Sort { get; set; }

        public virtual string Description { get; set; }
        public virtual string Title { get; set; }
    }
}
