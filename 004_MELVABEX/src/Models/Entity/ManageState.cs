namespace MELVABEX.Models.Entity
{
    /// <summary>An entry of HRController.StudentStaffData's awards (ManageState, its name).</summary>
    public class ManageState : Basic<string>
    {
        public virtual string Name { get; set; }
    }
}
