namespace MELVABEX.Models.Entity
{
    public class WorkUnit : Basic<long>
    {
        public virtual string Name { get; set; }
    }
}
