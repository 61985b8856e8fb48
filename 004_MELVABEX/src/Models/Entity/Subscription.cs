using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>A subscription (认购书) of a household by a customer (MarketController.RealEstate).</summary>
    public class Subscription : Basic<long>
    {
        public virtual DateTime? SubscriptionDate { get; set; }
        public virtual DateTime? ContractDate { get; set; }
        public virtual decimal? HouseholdId { get; set; }
        public virtual string HouseholdName { get; set; }
        public virtual decimal? CustomerId { get; set; }
        public virtual string CustomerName { get; set; }
        public virtual decimal? OwnerId { get; set; }
        public virtual string OwnerName { get; set; }
        public virtual string Attachment { get; set; }
        public virtual string Remarks { get; set; }
        public virtual decimal? Area { get; set; }
        public virtual decimal? Price { get; set; }
        public virtual decimal? TotalAmount { get; set; }
        public virtual decimal? Offerprice { get; set; }
        public virtual decimal? ReducePrice { get; set; }
        public virtual decimal? NetDiscount { get; set; }
        public virtual decimal? AttachmentVersion { get; set; }
        public virtual decimal? AttachmentStatus { get; set; }
    }
}
