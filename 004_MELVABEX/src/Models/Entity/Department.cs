namespace MELVABEX.Models.Entity
{
    /// <summary>A department of the product catalogue (ProductController.ProductMaintenance): its kind (0 the top) and its path of ids.</summary>
    public class Department : Basic<long>
    {
        public virtual int Type { get; set; }
        public virtual string IDPath { get; set; }
    }
}
