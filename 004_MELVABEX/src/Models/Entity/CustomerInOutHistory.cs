namespace MELVABEX.Models.Entity
{
    /// <summary>A customer import file (CustomerController.ListMergeImport).</summary>
    public class CustomerInOutHistory : Basic<long>
    {
        public virtual string FileName { get; set; }
        public virtual string OwnerDel { get; set; }
    }
}
