namespace MELVABEX.Models.Entity
{
    /// <summary>A customer's supplier (the supplier-customer import).</summary>
    public class CustomerSupplier : Basic<long>
    {
        public virtual Customer Customer { get; set; }
        public virtual Supplier Supplier { get; set; }
        /// <summary>The imported row's supplier names, comma-separated.</summary>
        public virtual string Suppliers { get; set; }
    }
}
