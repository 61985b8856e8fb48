using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>A competitor's price of a product as a member records it (ProductController.AppProducts).</summary>
    public class CompetitorPrice : Basic<long>
    {
        public virtual long UserId { get; set; }
        public virtual long ProductId { get; set; }
        public virtual string ProductName { get; set; }
        public virtual string Name { get; set; }
        public virtual string ProductSpec { get; set; }
        public virtual decimal? Money { get; set; }
        public virtual decimal ActualMoney { get; set; }
        public virtual DateTime Date { get; set; }
        public virtual int Status { get; set; }
        public virtual int VerifyId { get; set; }
        /// <summary>Not stored: the actual price summed with the earlier one of the product, as an import checks it.</summary>
        public decimal AccActualMoney;
    }
}
