namespace MELVABEX.Models.Entity
{
    /// <summary>A link record of a product's department (ProductController.ProductMaintenance): its text and the customer-department link it joins.</summary>
    public class LinkEntitys : Basic<long>
    {
        public virtual string PCName { get; set; }
        public virtual DepartmentCus DpWId { get; set; }
    }
}
