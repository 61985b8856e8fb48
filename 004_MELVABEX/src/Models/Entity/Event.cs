using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>A student's entry in a competition and its award (HRController.StudentStaffData).</summary>
    public class Event : Basic<string>
    {
        public virtual Student Student { get; set; }
        public virtual GameType GameType { get; set; }
        public virtual Staff Staff { get; set; }
        public virtual StudyYear StudyYear { get; set; }
        public virtual Rank Rank { get; set; }
        public virtual PrizeComment Comment { get; set; }
        public virtual PrizeLevel PrizeLevel { get; set; }
        public virtual ManageState ManageState { get; set; }
        public virtual string Name { get; set; }
        public virtual string Code { get; set; }
        public virtual int CtsZnum { get; set; }
        public virtual int Sort { get; set; }
        public virtual int TsSort { get; set; }
        public virtual string TsName { get; set; }
        public virtual string RegistNum { get; set; }
        public virtual string RegistRemark { get; set; }
        public virtual string Prize { get; set; }
        public virtual string RankName { get; set; }
        public virtual string PrizeLevelName { get; set; }
        public virtual string StudyYearName { get; set; }
        public virtual string DepartmentName { get; set; }
        public virtual string State { get; set; }
        public virtual string Remark { get; set; }
        public virtual DateTime? CreateTime { get; set; }
        public virtual string CreateBy { get; set; }
        public virtual DateTime? UpdateTime { get; set; }
        public virtual string UpdateBy { get; set; }
    }
}
