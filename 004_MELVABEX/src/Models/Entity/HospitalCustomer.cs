namespace MELVABEX.Models.Entity
{
    /// <summary>A customer of a hospital, imported by ToolsController.BulkImports's HospitalCustomerImp.</summary>
    public class HospitalCustomer : Basic<long>
    {
        public virtual Hospital Hospital { get; set; }
        public virtual Customer Customer { get; set; }
        public virtual string Rid { get; set; }
    }
}
