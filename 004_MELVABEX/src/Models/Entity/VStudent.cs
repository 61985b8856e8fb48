namespace MELVABEX.Models.Entity
{
    /// <summary>A student as HRController.StudentStaffData's award lists show and update him.</summary>
    public class VStudent : Basic<string>
    {
        public virtual string Name { get; set; }
        public virtual string Sect { get; set; }
        public virtual string Department { get; set; }
    }
}
