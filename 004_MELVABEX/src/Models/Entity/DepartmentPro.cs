using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    /// <summary>A product's department link (ProductController.ProductMaintenance): the department, its weight and its link records.</summary>
    public class DepartmentPro : Basic<long>
    {
        public virtual Department Department { get; set; }
        public virtual int PW { get; set; }
        public virtual IList<LinkEntitys> LEId { get; set; } = new List<LinkEntitys>();
    }
}
