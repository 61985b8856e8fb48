using System;

namespace MELVABEX.Models.Entity
{
    public class Integral : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual string Comment { get; set; }
        public virtual long? DepartmentId { get; set; }
        public virtual long? GroupId { get; set; }
        public virtual string EmployeeCode { get; set; }
        public virtual long? EmployeeId { get; set; }
        public virtual string EmployeeName { get; set; }
        public virtual string InRewardName { get; set; }
        public virtual string Evidence { get; set; }
        public virtual int? IntegralNumber { get; set; }
        public virtual string IntegralSource { get; set; }
        public virtual int? IntegralAffect { get; set; }
        public virtual string Remark { get; set; }
        public virtual long SourceId { get; set; }
        public virtual string SourceType { get; set; }
        public virtual string Type { get; set; }
    }
}
