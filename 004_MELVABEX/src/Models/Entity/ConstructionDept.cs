namespace MELVABEX.Models.Entity
{
    public class ConstructionDept : Basic<long>
    {
        public virtual WorkUnit WorkUnit { get; set; }
    }
}
