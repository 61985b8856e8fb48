using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class MaterialsCoupon : Basic<long>
    {
        public virtual string CouponNumber { get; set; }
        public virtual string CouponName { get; set; }
        // The coupon definition MarketController.CouponPages's pages show: kind, prices, validity, links, combination lines.
        public virtual string ConbinationName { get; set; }
        public virtual string Photo { get; set; }
        public virtual decimal? TotalAmount { get; set; }
        public virtual int? WriteOffNumbers { get; set; }
        public virtual int? MaterialsType { get; set; }
        public virtual MarketActivity MarketActivity { get; set; }
        public virtual MarketingCampaign Campaign { get; set; }
        public virtual int? DistributionNumber { get; set; }
        public virtual int? TerminalAssistType { get; set; }
        public virtual IList<MaterialCombination> MaterialCombinations { get; set; }
        public virtual MaterialsOrPrint MaterialsOrPrint { get; set; }
        public virtual int? TagRuleType { get; set; }
        public virtual string TagRule { get; set; }
        public virtual long? Publisher { get; set; }
        public virtual int? MaterialsNumber { get; set; }
        public virtual int? Status { get; set; }
        public virtual string Note { get; set; }
        public virtual int? ValidityPathType { get; set; }
        public virtual int? GetRewardType { get; set; }
        public virtual Customer Suppliers { get; set; }
        public virtual DateTime? Validity { get; set; }
        public virtual decimal? MinimumSpendingAmount { get; set; }
        public virtual decimal? Surplus { get; set; }
        public virtual DateTime? EffectiveTimeBegin { get; set; }
        public virtual DateTime? EffectiveTimeEnd { get; set; }
        public virtual int? NumberRule { get; set; }
    }
}
