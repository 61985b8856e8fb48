namespace MELVABEX.Models.Entity
{
    /// <summary>A customer's department link (ProductController.ProductMaintenance): the department and the ids it is linked with, as text.</summary>
    public class DepartmentCus : Basic<long>
    {
        public virtual Department Department { get; set; }
        public virtual string DcId { get; set; }
    }
}
