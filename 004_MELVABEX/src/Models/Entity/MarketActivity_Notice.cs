namespace MELVABEX.Models.Entity
{
    /// <summary>A notice (channel) of a market activity, for new or old customers, with its filter (MarketController.FormPages).</summary>
    public class MarketActivity_Notice : Basic<long>
    {
        public virtual long MarketActivity { get; set; }
        public virtual long Notice { get; set; }
        public virtual bool IsNewCustomer { get; set; }
        public virtual long Filter { get; set; }
    }
}
