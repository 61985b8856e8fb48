using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>
    /// 卡片来源的默认部门
    /// </summary>
    public class CTypeDepartment : Basic<long>
    {
        public virtual long EnumId { get; set; }
        public virtual long? DepartmentId { get; set; }
    }
}
