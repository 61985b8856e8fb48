namespace MELVABEX.Models.Entity
{
    /// <summary>A customer or contact assigned to a member (CustomerController.AssignPhoneDynamics's dalTask).</summary>
    public class AssignTask : Basic<long>
    {
        public virtual long UserId { get; set; }
        public virtual long? CustomerId { get; set; }
        public virtual long? ContactsId { get; set; }
    }
}
