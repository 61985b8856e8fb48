namespace MELVABEX.Models.Entity
{
    /// <summary>A hospital a market survey is made in (MarketController.MarketSurveys).</summary>
    public class Hospital : Basic<long>
    {
        public virtual string Hospital_Name { get; set; }
        public virtual Customer Customer { get; set; }
        public virtual Customer Cus { get; set; }
        public virtual Customer OriginCustomer { get; set; }
    }
}
