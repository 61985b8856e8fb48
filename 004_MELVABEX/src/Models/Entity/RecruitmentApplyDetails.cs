using System;

namespace MELVABEX.Models.Entity
{
    public class RecruitmentApplyDetails : Basic<long>
    {
        public virtual long RecruitmentApplyId { get; set; }
    }
}
