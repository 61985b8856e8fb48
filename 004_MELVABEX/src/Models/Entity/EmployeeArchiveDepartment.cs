using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>
    /// 员工档案所在部门
    /// </summary>
    public class EmployeeArchiveDepartment : Basic<long>
    {
        public virtual long EmployeeArchiveId { get; set; }
        public virtual long? DepartmenId { get; set; }
        public virtual bool Default { get; set; }
    }
}
