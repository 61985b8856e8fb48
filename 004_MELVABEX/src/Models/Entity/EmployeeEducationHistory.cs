using System;

namespace MELVABEX.Models.Entity
{
    public class EmployeeEducationHistory : Basic<long>
    {
        public virtual long? EmployeeId { get; set; }
    }
}
