namespace MELVABEX.Models.Entity
{
    /// <summary>A customer's life-cycle state and level (CustomerController.35).</summary>
    public class CustomerLifeCycle : Basic<long>
    {
        public virtual int State { get; set; }
        public virtual int Level { get; set; }
    }
}
