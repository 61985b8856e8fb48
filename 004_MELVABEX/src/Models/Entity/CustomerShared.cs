namespace MELVABEX.Models.Entity
{
    /// <summary>A customer shared with a member (CustomerController.ListMergeImport).</summary>
    public class CustomerShared : Basic<long>
    {
        public virtual Customer Customer { get; set; }
        public virtual User User { get; set; }
        public virtual System.DateTime? ShareDate { get; set; }
    }
}
