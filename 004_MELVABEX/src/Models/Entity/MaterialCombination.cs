namespace MELVABEX.Models.Entity
{
    /// <summary>A line of a coupon's combination (MarketController.CouponPages): its kind, the material or print it names, the number and gift times.</summary>
    public class MaterialCombination : Basic<long>
    {
        public virtual int? CombinationType { get; set; }
        public virtual MaterialsOrPrint MaterialsOrPrint { get; set; }
        public virtual int? MaterialsLnumber { get; set; }
        public virtual int? GiftTimes { get; set; }
    }
}
