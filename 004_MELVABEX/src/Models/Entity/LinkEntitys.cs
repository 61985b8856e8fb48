namespace MELVABEX.Models.Entity
{
    /// <summary>A link record of a product's department (ProductController.24): its text and the customer-department link it joins.</summary>
    public class LinkEntitys : Basic<long>
    {
        public virtual string PCName { get; set; }
        public virtual DepartmentCus DpWId { get; set; }
    }
}
