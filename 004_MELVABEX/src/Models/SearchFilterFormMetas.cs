namespace MELVABEX.Models
{
    /// <summary>The page a purchasing list's search form asks for when it pages automatically (ProductController.PurchaseEnquiries).</summary>
    public class SearchFilterFormMetas
    {
        public int PageIndex { get; set; } = 1;

        public int PageSize { get; set; } = 20;
    }
}
