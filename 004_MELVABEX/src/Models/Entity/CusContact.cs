namespace MELVABEX.Models.Entity
{
    /// <summary>A contact of a customer, one of them its primary contact (the HQL of the service list names it).</summary>
    public class CusContact : Basic<long>
    {
        public virtual long Customer { get; set; }
        public virtual Contacts Contact { get; set; }
        public virtual bool IsPrimary { get; set; }
    }
}
