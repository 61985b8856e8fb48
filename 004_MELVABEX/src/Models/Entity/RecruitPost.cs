using System;

namespace MELVABEX.Models.Entity
{
    public class RecruitPost : Basic<long>
    {
        public virtual string Name { get; set; }
    }
}
