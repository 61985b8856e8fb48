namespace MELVABEX.Models.Entity
{
    /// <summary>An individual award (HRController.StudentStaffData's individual award table).</summary>
    public class IndividualPrizeEvent : Event
    {
    }
}
