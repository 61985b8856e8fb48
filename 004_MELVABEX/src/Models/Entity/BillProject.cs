namespace MELVABEX.Models.Entity
{
    /// <summary>A project line of a bill (invoice or voucher).</summary>
    public class BillProject : Basic<long>
    {
        public virtual long BillId { get; set; }
    }
}
