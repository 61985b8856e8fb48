namespace MELVABEX.Models.Entity
{
    /// <summary>An individual award (HRController.27's individual award table).</summary>
    public class IndividualPrizeEvent : Event
    {
    }
}
