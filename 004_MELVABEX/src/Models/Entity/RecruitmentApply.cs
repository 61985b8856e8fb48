using System;

namespace MELVABEX.Models.Entity
{
    public class RecruitmentApply : Basic<long>
    {
        public virtual string Title { get; set; }
        public virtual string AuditComment { get; set; }
    }
}
