using System;

namespace MELVABEX.Models.Entity
{
    public class EmployeeKinsfolk : Basic<long>
    {
        public virtual long? EmployeeId { get; set; }
    }
}
