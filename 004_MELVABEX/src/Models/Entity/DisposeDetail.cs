using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    /// <summary>
    /// 处理结果：客户服务或投诉（TypeId）的一条处理记录，ServeId 指向所属记录
    /// </summary>
    public class DisposeDetail : Basic<long>
    {
        public virtual long? ServeId { get; set; }
        public virtual int TypeId { get; set; }
        public virtual string Process { get; set; }
        public virtual long? EmployeeId { get; set; }

        public virtual void Delete()
        {
            GetRepository().Delete(this);
        }
    }
}
