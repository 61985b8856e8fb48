using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class MaterialsGift : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual long? SupliersId { get; set; }
        /// <summary>The member who bought the gift (MarketController.GiftQueryForms checks the rows' rights on him).</summary>
        public virtual long? BuyerId { get; set; }
    }
}
