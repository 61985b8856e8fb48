using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class PostChange : Basic<long>
    {
        public virtual long? EmployeeId { get; set; }
        public virtual long? NewDepartmentId { get; set; }
        public virtual long? NewPostId { get; set; }
        public virtual DateTime? ChangeDay { get; set; }
        public virtual string Reason { get; set; }
    }
}
