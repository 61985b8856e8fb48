using System;

namespace MELVABEX.Models.Entity
{
    public class EmailInterface : Basic<long>
    {
        public virtual long EmployeeId { get; set; }

    }
}
