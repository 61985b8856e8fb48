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
        public virtual string Spec { get; set; }
        public virtual int? ProdType { get; set; }
        public virtual int State { get; set; }
        public virtual decimal InitStockNum { get; set; }
        public virtual bool IsDate { get; set; }
        public virtual Supplier Supplier { get; set; }
        public virtual string EnableDate { get; set; }
        /// <summary>Not stored: the special prices of the product list it is exported in (ProductService, for ProductController.26).</summary>
        public List<MELVABEX.Models.Entity.SpecialPrice> PriceList;
        /// <summary>Not stored: its general price and its grades' special prices (ProductService).</summary>
        public List<MELVABEX.Models.SalePrice> SalePrice;
        /// <summary>Not stored: the sale prices of the customer price list (ProductController.26).</summary>
        public List<MELVABEX.Models.SalePrice> SpecialPrice;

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
