namespace MELVABEX.Models.Entity
{
    /// <summary>A number imported for a coupon definition (MarketController.CouponPages: CBDID is the coupon's id).</summary>
    public class CouponDefinitionDetail : Basic<long>
    {
        public virtual long? CBDID { get; set; }
        public virtual string DetailNumber { get; set; }
    }
}
