namespace MELVABEX.Models.Entity
{
    public class Supplier : Basic<long>
    {
        public virtual string Name { get; set; }
    }
}
