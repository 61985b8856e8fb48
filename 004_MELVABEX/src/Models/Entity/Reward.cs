using System;

namespace MELVABEX.Models.Entity
{
    public class Reward : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual string Comment { get; set; }
        public virtual long? DepartmentId { get; set; }
        public virtual long? GroupId { get; set; }
        public virtual string EmployeeCode { get; set; }
        public virtual long? EmployeeId { get; set; }
        public virtual string EmployeeName { get; set; }
        public virtual long? UserId { get; set; }
        public virtual int? FurhterPoints { get; set; }
        public virtual string InRewardName { get; set; }
        public virtual string InRewardMoney { get; set; }
        public virtual decimal? RewardMoney { get; set; }
        public virtual int? RewardNumber { get; set; }
        public virtual string RewardType { get; set; }
        public virtual string RewardContent { get; set; }
        public virtual string SourceType { get; set; }
        public virtual int? IntegralAffect { get; set; }
    }
}
