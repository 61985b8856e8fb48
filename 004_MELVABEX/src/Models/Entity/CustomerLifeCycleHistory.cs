namespace MELVABEX.Models.Entity
{
    /// <summary>An event of a customer's life cycle with its operator as JSON (CustomerController.ListMergeImport).</summary>
    public class CustomerLifeCycleHistory : Basic<long>
    {
        public virtual Customer Customer { get; set; }
        public virtual System.DateTime? Time { get; set; }
        public virtual string EventName { get; set; }
        public virtual string Data { get; set; }
        public virtual int State { get; set; }
        public virtual int Level { get; set; }
        public virtual string Oper { get; set; }
    }
}
