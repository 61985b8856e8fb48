using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class EmployeeArchive : Basic<long>
    {
        public virtual string Picture { get; set; }
        public virtual string Name { get; set; }
        public virtual string FileNumber { get; set; }
        public virtual long? DepartmentId { get; set; }
        public virtual long? GroupId { get; set; }
        public virtual string GroupName { get; set; }
        public virtual long? PostionId { get; set; }
        public virtual string PostName { get; set; }
        public virtual int? Integral { get; set; }
        public virtual long? ResumeId { get; set; }
        public virtual Resume Resume { get; set; }
        public virtual int? Status { get; set; }
        public virtual DateTime? Birthday { get; set; }

        public virtual IList<EmployeeFamily> EmployeeFamily { get; set; }
        public virtual IList<EmployeeKinsfolk> EmployeeKinsfolk { get; set; }
        public virtual IList<EmployeeEducationHistory> EmployeeEducationHistory { get; set; }
        public virtual IList<EmployeeWorkHistory> EmployeeWorkHistory { get; set; }
    }
}
