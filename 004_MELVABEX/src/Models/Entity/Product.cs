using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class Product : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual decimal CurrentStockNum { get; set; }
        public virtual decimal CostPrice { get; set; }
        public virtual decimal CostMoney { get; set; }
        public virtual long? CategoryId { get; set; }
        public virtual string No { get; set; }
        public virtual int? Units { get; set; }
        public virtual decimal Weight { get; set; }
        public virtual string Brand { get; set; }
        public virtual decimal GeneralCustomerPrice { get; set; }
        public virtual decimal HighestStockNum { get; set; }
        public virtual decimal LowestStockNum { get; set; }
        public virtual decimal? MarketPrice { get; set; }

        /// <summary>Deletes the product: into the recycle bin when asked, else for good.</summary>
        public virtual void Delete(bool toRecycleBin)
        {
            if (toRecycleBin)
            {
                InRecycleBin = true;
                GetRepository().Update(this);
            }
            else
                GetRepository().Delete(this);
        }
    }
}
