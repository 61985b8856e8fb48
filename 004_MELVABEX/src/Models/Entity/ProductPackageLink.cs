namespace MELVABEX.Models.Entity
{
    /// <summary>A product's place in a package (ProductController.ProductMaintenance: a product in one is not deleted).</summary>
    public class ProductPackageLink : Basic<long>
    {
        public virtual Product Product { get; set; }
    }
}
