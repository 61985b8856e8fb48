namespace MELVABEX.Models.Entity
{
    /// <summary>A department of the student and staff pieces (HRController.StudentStaffData: its tree by ParentId, "-1" at the top).</summary>
    public class SectDepartment : Basic<string>
    {
        public virtual string Name { get; set; }
        public virtual string ParentId { get; set; }
        public virtual string Guid { get; set; }
        public virtual string Path { get; set; }
        public virtual string Sect { get; set; }
        public virtual int OrderIndex { get; set; }
    }
}
