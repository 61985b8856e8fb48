namespace MELVABEX.Models.Entity
{
    /// <summary>A special-price application of a product (ProductController.ProductMaintenance moves its base price with the product's).</summary>
    public class SpecialPriceApply : Basic<long>
    {
        public virtual long ProductId { get; set; }
        public virtual decimal? BasePrice { get; set; }
    }
}
