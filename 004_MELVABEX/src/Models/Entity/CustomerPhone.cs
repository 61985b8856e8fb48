namespace MELVABEX.Models.Entity
{
    /// <summary>A phone number of a customer (ParentId) (CustomerController.AssignPhoneDynamics).</summary>
    public class CustomerPhone : Basic<long>
    {
        public virtual string Number { get; set; }
        public virtual long? ParentId { get; set; }
    }
}
