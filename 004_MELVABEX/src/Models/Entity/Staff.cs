namespace MELVABEX.Models.Entity
{
    /// <summary>A staff member of HRController.StudentStaffData (State 0: not stored yet).</summary>
    public class Staff : Basic<string>
    {
        public virtual string Name { get; set; }
        public virtual int State { get; set; }
        public virtual string UpdateBy { get; set; }
        public virtual SectDepartment Department { get; set; }
    }
}
