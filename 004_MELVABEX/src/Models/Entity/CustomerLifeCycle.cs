namespace MELVABEX.Models.Entity
{
    /// <summary>A customer's life-cycle state and level (CustomerController.ListMergeImport).</summary>
    public class CustomerLifeCycle : Basic<long>
    {
        public virtual int State { get; set; }
        public virtual int Level { get; set; }
    }
}
