namespace MELVABEX.Models.Entity
{
    /// <summary>A customer's retail stock (CustomerController.SearchImportExport moves the unsold to another customer).</summary>
    public class RStock : Basic<long>
    {
        public virtual Customer Customer { get; set; }
        public virtual bool IsSelled { get; set; }
    }
}
