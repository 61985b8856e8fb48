using System;

namespace MELVABEX.Models.Entity
{
    public class EmployeeWorkHistory : Basic<long>
    {
        public virtual long? EmployeeId { get; set; }
    }
}
