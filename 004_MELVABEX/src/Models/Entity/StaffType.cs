namespace MELVABEX.Models.Entity
{
    public class StaffType : Basic<long>
    {
        public virtual string Name { get; set; }
    }
}
