namespace MELVABEX.Models.Entity
{
    /// <summary>A student declared for the year's innovator selection (HRController.StudentStaffData's Declare).</summary>
    public class AnnualPerson : Basic<string>
    {
        public virtual Student Stu { get; set; }
        public virtual SectDepartment Department { get; set; }
        public virtual string Sect { get; set; }
        public virtual string StartYear { get; set; }
        public virtual byte[] EnclosurePhoto { get; set; }
        public virtual string Name { get; set; }
        public virtual string Idcard { get; set; }
    }
}
