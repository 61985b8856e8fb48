namespace MELVABEX.Models.Entity
{
    /// <summary>A customer's appointment to a market activity (MarketController.PageNavigation's receipt page).</summary>
    public class AppointmentCustomer : Basic<long>
    {
        public virtual Customer Customer { get; set; }
        public virtual MarketActivity MarketActivity { get; set; }
    }
}
