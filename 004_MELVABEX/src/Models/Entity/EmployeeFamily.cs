using System;

namespace MELVABEX.Models.Entity
{
    public class EmployeeFamily : Basic<long>
    {
        public virtual long? EmployeeId { get; set; }
        public virtual long? ArchiveId { get; set; }
    }
}
