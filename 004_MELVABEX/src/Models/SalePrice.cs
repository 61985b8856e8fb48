namespace MELVABEX.Models
{
    /// <summary>
    /// A product's sale price (Product.SalePrice, filled by ProductService for the special-price
    /// lists): the general price (no member grade) or a member grade's special price.
    /// </summary>
    public class SalePrice
    {
        /// <summary>The member grade the price is for; null for the general price.</summary>
        public long? MemberId { get; set; }

        /// <summary>The area or member grade the price belongs to (the grade's id; null for the general price).</summary>
        public long? AreaOrMemberGrade { get; set; }

        public decimal Price { get; set; }
    }
}
