namespace MELVABEX.Models.Entity
{
    /// <summary>An entry of HRController.27's awards (ManageState, its name).</summary>
    public class ManageState : Basic<string>
    {
        public virtual string Name { get; set; }
    }
}
