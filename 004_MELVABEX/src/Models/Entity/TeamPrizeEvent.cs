namespace MELVABEX.Models.Entity
{
    /// <summary>A team member's award (HRController.StudentStaffData's team award table).</summary>
    public class TeamPrizeEvent : Event
    {
        public virtual TeamPrize TeamPrize { get; set; }
    }
}
