namespace MELVABEX.Models.Entity
{
    /// <summary>An activity's sales staff (MarketController.DynamicRecords).</summary>
    public class ActivityRang : Basic<long>
    {
        public virtual MarketActivity MarketActivity { get; set; }
        public virtual User MarketSales { get; set; }
        public virtual string EmployeeNumber { get; set; }
    }
}
