using System;

namespace MELVABEX.Models.Entity
{
    public class TelNumSet : Basic<long>
    {
        public virtual long EmployeeId { get; set; }
        public virtual string Ext { get; set; }

    }
}
