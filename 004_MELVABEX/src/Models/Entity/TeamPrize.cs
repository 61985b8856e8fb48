namespace MELVABEX.Models.Entity
{
    /// <summary>A team's award (HRController.StudentStaffData: its state).</summary>
    public class TeamPrize : Basic<string>
    {
        public virtual string State { get; set; }
    }
}
