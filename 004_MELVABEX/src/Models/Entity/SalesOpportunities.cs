using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class SalesOpportunities : Basic<long>
    {
        public virtual long? OpportunitiesFollow { get; set; }
        public virtual string Title { get; set; }
        public virtual long Customer { get; set; }
        public virtual DateTime? DiscoverDate { get; set; }
        public virtual DateTime? ExpectSigningDate { get; set; }
        public virtual long State { get; set; }
        public virtual bool? IsBval { get; set; }
        public virtual long? MarketActivity { get; set; }
        public virtual DateTime? UpdateTime { get; set; }
        public virtual long? CustomerSource { get; set; }
        public virtual long? FromId { get; set; }
        // The opportunity page (MarketController.PageNavigation): its source and status codes and its sales owner.
        public virtual string Source { get; set; }
        public virtual string Status { get; set; }
        public virtual long? SaleOwner { get; set; }
        /// <summary>The cancel reason (a look-up entry's id) and its text (MarketController.MarketActivities).</summary>
        public virtual long? Cancel { get; set; }
        public virtual string CancelStr { get; set; }
        /// <summary>The opportunity's product, person in charge and purchase figures (MarketController.DynamicRecords).</summary>
        public virtual string Name { get; set; }
        public virtual Commodity Commodity { get; set; }
        public virtual User PersonCharge { get; set; }
        public virtual int? LifeTime { get; set; }
        public virtual int? NumberOfPurchaseCurrent { get; set; }
        public virtual DateTime? LatestBuyDate { get; set; }
        public virtual decimal? AmountOfcurrentpurchase { get; set; }
        public virtual decimal? AvgPersOnsellingPriceOfPastYear { get; set; }
        public virtual string CommonSalesChannelsInPastYear { get; set; }
        public virtual string Phone { get; set; }
        public virtual string Weighting { get; set; }
        public virtual string Probability { get; set; }
        public virtual string Scale { get; set; }
    }
}
