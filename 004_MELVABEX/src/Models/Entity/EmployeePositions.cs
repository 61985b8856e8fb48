using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>
    /// 业务单元下的岗位
    /// </summary>
    public class EmployeePositions : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual long OrganizationId { get; set; }
        public virtual bool IsDisabled { get; set; }
    }
}
