using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class Communication : Basic<long>
    {
        public virtual long? EmployeeId { get; set; }
        public virtual DateTime? Time { get; set; }
        public virtual string Place { get; set; }
        public virtual string PersonInCharge { get; set; }
        public virtual string Subject { get; set; }
        public virtual string Target { get; set; }
        public virtual string Content { get; set; }
        public virtual long? InputerId { get; set; }
        public virtual DateTime? InputTime { get; set; }
    }
}
