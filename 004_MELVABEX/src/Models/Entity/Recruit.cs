using System;

namespace MELVABEX.Models.Entity
{
    public class Recruit : Basic<long>
    {
        public virtual string RecruitName { get; set; }
        public virtual RecruitCategory Category { get; set; }
    }
}
