namespace MELVABEX.Models.Entity
{
    /// <summary>A competition entry as HRController.StudentStaffData's award details list it.</summary>
    public class VEvent : Basic<string>
    {
        public virtual VStudent Student { get; set; }
        public virtual string StudyYear { get; set; }
        public virtual string GameTypeName { get; set; }
        public virtual string PrizeLevelName { get; set; }
        public virtual string RankName { get; set; }
        public virtual int SortNum { get; set; }
        public virtual string StudyYearName { get; set; }
        public virtual string RegistNum { get; set; }
        public virtual string RegistCheckFlag { get; set; }
        public virtual string Prize { get; set; }
        public virtual string PrizeCheckFlag { get; set; }
        public virtual string State { get; set; }
        public virtual string Remark { get; set; }
    }
}
