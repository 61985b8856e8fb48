/*
 * Describes a product record keyed by long: stock levels, prices, supplier and category links,
 * pictures, and department and package links. Its stored members are virtual properties, while the
 * three price lists are plain public fields with no initializer, so they stay null until a service
 * assigns them for export. Delete either flags the product as in the recycle bin and saves it
 * through the repository, or removes it through the same repository.
 */
using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    /// <summary>
    /// InRecycleBin and GetRepository, used by Delete, are inherited from Basic&lt;long&gt;, which
    /// also fixes the key type as long.
    /// </summary>
    public class Product : Basic<long>
    {
        /// <summary>The product's supplier ids, separated by commas (ProductController.AppProducts).</summary>
        public virtual string ProviderIds { get; set; }
        public virtual string Name { get; set; }
        /// <summary>
        /// Stock and money amounts are decimal, so fractional quantities such as 2.5 are held
        /// exactly rather than rounded as a double would be.
        /// </summary>
        public virtual decimal CurrentStockNum { get; set; }
        public virtual decimal CostPrice { get; set; }
        public virtual decimal CostMoney { get; set; }
        /// <summary>
        /// Nullable, so a product may exist with no category, and readers must handle null.
        /// </summary>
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
        /// <summary>
        /// The Supplier reference is kept apart from the ProviderIds text, and nothing here derives
        /// one from the other.
        /// </summary>
        public virtual Supplier Supplier { get; set; }
        /// <summary>
        /// Held as text rather than DateTime, so any date parsing or format is up to the code that
        /// reads it.
        /// </summary>
        public virtual string EnableDate { get; set; }
        /// <summary>The stock pieces' product fields (ProductController.StockManagement): the name's dictionary entry, tax, weight unit, use, limits, pictures.</summary>
        public virtual long? NameID { get; set; }
        public virtual decimal Tax { get; set; }
        public virtual string UnitOfWeight { get; set; }
        public virtual string Purpose { get; set; }
        public virtual string Others { get; set; }
        public virtual decimal LowerTead { get; set; }
        public virtual decimal HigherTead { get; set; }
        public virtual string Img1 { get; set; }
        public virtual string Img2 { get; set; }
        public virtual string Img3 { get; set; }
        public virtual string Img4 { get; set; }
        public virtual string Img5 { get; set; }
        public virtual string Img6 { get; set; }
        public virtual string ImgN { get; set; }
        /// <summary>The catalogue's number, state, stock, prices, pictures and departments (ProductController.ProductMaintenance).</summary>
        public virtual string ProductSn { get; set; }
        public virtual int? ProductStatus { get; set; }
        public virtual decimal? UseStock { get; set; }
        public virtual decimal? UseCapacity { get; set; }
        public virtual decimal? Volume { get; set; }
        public virtual decimal? AlertLessStockSetup { get; set; }
        public virtual decimal? AlertMoreStockSetup { get; set; }
        public virtual decimal? CringePrice { get; set; }
        public virtual decimal? BasePrice { get; set; }
        public virtual long? ProductProperty { get; set; }
        public virtual string ProductImg { get; set; }
        public virtual string MaxImg { get; set; }
        public virtual int? MaxImgFlag { get; set; }
        public virtual int? MinImgFlag { get; set; }
        public virtual string PackageLinkRel { get; set; }
        public virtual string Desc { get; set; }
        public virtual DateTime? ModifyTime { get; set; }
        public virtual DateTime? PlanProductDate { get; set; }
        public virtual User ModifyPerson { get; set; }
        public virtual string SearchKeyWords { get; set; }
        public virtual int? StockType { get; set; }
        public virtual Department Department { get; set; }
        /// <summary>
        /// DProId holds a DepartmentPro object, not a number.
        /// </summary>
        public virtual DepartmentPro DProId { get; set; }
        public virtual ProductPackageLink ProductPackageLink { get; set; }
        public virtual IList<Project> Project { get; set; }
        /// <summary>Not stored: the special prices of the product list it is exported in (ProductService, for ProductController.PriceListExcel).</summary>
        public List<MELVABEX.Models.Entity.SpecialPrice> PriceList;
        /// <summary>Not stored: its general price and its grades' special prices (ProductService).</summary>
        public List<MELVABEX.Models.SalePrice> SalePrice;
        /// <summary>Not stored: the sale prices of the customer price list (ProductController.PriceListExcel).</summary>
        public List<MELVABEX.Models.SalePrice> SpecialPrice;

        /// <summary>Deletes the product: into the recycle bin when asked, else for good.</summary>
        public virtual void Delete(bool toRecycleBin)
        {
            // True gives a soft delete: the record stays and only its flag changes, so it can
            // still be read back; false removes it outright.
            if (toRecycleBin)
            {
                // Set first so that the Update call that follows carries the flag to the
                // repository.
                InRecycleBin = true;
                // Update rather than Delete, so the recycled product stays in the repository.
                GetRepository().Update(this);
            }
            else
                GetRepository().Delete(this);
        }
    }
}
