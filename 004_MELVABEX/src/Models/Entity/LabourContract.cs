using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class LabourContract : Basic<long>
    {
        public virtual string Title { get; set; }
        public virtual long? EmployeeId { get; set; }
        public virtual string No { get; set; }
    }
}
