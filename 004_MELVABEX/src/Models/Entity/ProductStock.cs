namespace MELVABEX.Models.Entity
{
    /// <summary>A product's requested stock at a location, imported by ToolsController.BulkImports's ProductStock.</summary>
    public class ProductStock : Basic<long>
    {
        public virtual Product Product { get; set; }
        public virtual decimal RequsetNum { get; set; }
        public virtual string LocNo { get; set; }
    }
}
