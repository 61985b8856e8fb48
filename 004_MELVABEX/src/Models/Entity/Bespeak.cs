namespace MELVABEX.Models.Entity
{
    /// <summary>An appointment (约见) with a customer for a project (CustomerController.ListMergeImport); its state is a dictionary entry's id.</summary>
    public class Bespeak : Basic<long>
    {
        public virtual long LifeCycleStateId { get; set; }
        public virtual System.DateTime? BeginTime { get; set; }
        public virtual System.DateTime? EndTime { get; set; }
        public virtual Project Project { get; set; }
        public virtual Customer Customer { get; set; }
        public virtual System.DateTime? ModifyTime { get; set; }
    }
}
