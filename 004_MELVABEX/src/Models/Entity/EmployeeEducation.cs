using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>
    /// 员工学历信息
    /// </summary>
    public class EmployeeEducation : Basic<long>
    {
        public virtual bool IsDefault { get; set; }
        public virtual DateTime? JoinSchoolTime { get; set; }
        public virtual DateTime? GraduationTime { get; set; }
        public virtual long? EducationBackgroundTypeId { get; set; }
        public virtual long? UniversityId { get; set; }
        public virtual string GraduatefromSchool { get; set; }
        public virtual long? DegreeTypeId { get; set; }
        public virtual string DegreeType { get; set; }
    }
}
