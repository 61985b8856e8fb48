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
