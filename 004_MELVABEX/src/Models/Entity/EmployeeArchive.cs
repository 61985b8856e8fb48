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
        public virtual string Myinfo { get; set; }
        public virtual bool IsDefault { get; set; }
        public virtual long? CTypeId { get; set; }
        public virtual long? OrganizationId { get; set; }
        public virtual DateTime? HireDate { get; set; }
        public virtual string Email1 { get; set; }
        public virtual string Email2 { get; set; }
        public virtual string OfficeTel { get; set; }
        public virtual string CarUsageOption { get; set; }
        public virtual string ZipCode { get; set; }
        public virtual string Address { get; set; }
        public virtual string TelePhone { get; set; }
        public virtual string Mobile { get; set; }
        public virtual string Mobile1 { get; set; }
        public virtual string RelatedPerson { get; set; }
        public virtual string RelatedPersonThanRelation { get; set; }
        public virtual string RelatedPersonMobile { get; set; }
        public virtual string EmergencyName { get; set; }
        public virtual string EmergencyNameThanRelation { get; set; }
        public virtual string EmergencyNameMobile { get; set; }
        public virtual string IdCard { get; set; }
        public virtual string BirthPlace { get; set; }
        public virtual string Nation { get; set; }
        public virtual string CarLicense { get; set; }
        public virtual string BloodType { get; set; }
        public virtual string SpecialHobbies { get; set; }
        public virtual string SpecialCertificates { get; set; }
        public virtual string Health { get; set; }
        public virtual string HeightWeight { get; set; }
        public virtual string WorkWear { get; set; }
        public virtual string MedicalHistory { get; set; }
        public virtual string OperativeRecord { get; set; }
        public virtual string Insurance { get; set; }
        public virtual string MedicalRecord { get; set; }
        public virtual string SanDaCertificates { get; set; }
        public virtual string ServiceRecords { get; set; }
        public virtual string SocialSecurityAccount { get; set; }
        public virtual string AccountBankName { get; set; }
        public virtual string AccountNumber { get; set; }
        public virtual int? Sex { get; set; }
        public virtual DateTime? TermDate { get; set; }
        public virtual long? RankId { get; set; }
        public virtual Rank Rank { get; set; }
        public virtual Post Post { get; set; }
        public virtual long? StaffTypeId { get; set; }
        public virtual StaffType StaffType { get; set; }
        public virtual long? UserId { get; set; }
        public virtual Group Group { get; set; }
        public virtual long? UpdaterId { get; set; }
        public virtual DateTime? UpdateTime { get; set; }
        public virtual string Acl { get; set; }

        public virtual IList<EmployeeFamily> EmployeeFamily { get; set; }
        public virtual IList<EmployeeKinsfolk> EmployeeKinsfolk { get; set; }
        public virtual IList<EmployeeEducationHistory> EmployeeEducationHistory { get; set; }
        public virtual IList<EmployeeWorkHistory> EmployeeWorkHistory { get; set; }
    }
}
