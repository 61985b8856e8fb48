using System;

namespace MELVABEX.Models.Entity
{
    public class SMShistory : Basic<long>
    {
        public virtual int Channel { get; set; }
        public virtual string SMName { get; set; }
        public virtual string SMMobile { get; set; }
        public virtual string SMContent { get; set; }
        public virtual long EmployeeId { get; set; }
        public virtual DateTime SMTime { get; set; }
        public virtual string Status { get; set; }
    }
}
