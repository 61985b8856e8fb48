using System;

namespace MELVABEX.Models.Entity
{
    public class Resume : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual string FileNumber { get; set; }
        public virtual long? EmployeeId { get; set; }
        public virtual string EmployeeName { get; set; }
        public virtual long? PostId { get; set; }
        public virtual DateTime? InputTime { get; set; }
        public virtual DateTime? ReportDay { get; set; }
        public virtual bool IsArchived { get; set; }
        public virtual bool? IsBack { get; set; }
        public virtual bool IsEmployee { get; set; }
        public virtual int? State { get; set; }
        public virtual decimal? Score { get; set; }
        public virtual User User { get; set; }
        public virtual string checkstate { get; set; }
        public virtual int? Sex { get; set; }
        public virtual long? Degree { get; set; }
        public virtual int? Graduate { get; set; }
        public virtual long? IsMarry { get; set; }
        public virtual long? Driving { get; set; }
        public virtual long? Vehicle { get; set; }
        public virtual long? SourceId { get; set; }
        public virtual long? SkillLevel { get; set; }
        public virtual int? Sort { get; set; }
        public virtual DateTime? Birthday { get; set; }
        public virtual string HomePlace { get; set; }
        public virtual string Professional { get; set; }
        public virtual string Ministry { get; set; }
        public virtual string Company { get; set; }
        public virtual string Position { get; set; }
        public virtual string Worktime { get; set; }
        public virtual int? Height { get; set; }
        public virtual string Teleplone { get; set; }
        public virtual string Wechat { get; set; }
        public virtual int? CommunicateStatus { get; set; }
        public virtual Tracker Tracker { get; set; }
        public virtual Recruit Recruit { get; set; }
        public virtual bool? TerminationStatus { get; set; }
        public virtual DictionaryData UnSeleReason { get; set; }
        public virtual DateTime? UpdeductionTime { get; set; }
        public virtual long? ParseProcess { get; set; }
        public virtual DictionaryData IMPortant { get; set; }
        public virtual Group ILikeDepart { get; set; }
        public virtual DictionaryData Channel { get; set; }
        public virtual Group Depart { get; set; }
    }
}
