using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>The prices of a product on a stock put-in line, per warehouse.</summary>
    public class StorageEntryPriceMap : Basic<long>
    {
        public virtual long StorageEntryId { get; set; }
        public virtual long WarehouseManagementId { get; set; }
        public virtual long ProductId { get; set; }
        public virtual string ProductNumber { get; set; }
        public virtual string ProductName { get; set; }
        public virtual string ProductBrand { get; set; }
        public virtual string ProductStandard { get; set; }
        public virtual string ProductUnits { get; set; }
        public virtual decimal SpreadRatio { get; set; }
        public virtual decimal MinStock { get; set; }
        public virtual int MinStockDays { get; set; }
        public virtual decimal MaxStock { get; set; }
        public virtual int MaxStockDays { get; set; }
        public virtual decimal DistributionAllotStock { get; set; }
        public virtual int DistributionStockDays { get; set; }
        public virtual decimal YieldSpreadRatio { get; set; }
        public virtual decimal Number { get; set; }
        public virtual decimal Price { get; set; }
        public virtual decimal AssemblingFee { get; set; }
        public virtual decimal DistributionPrice { get; set; }
        public virtual decimal YieldPrice { get; set; }
        public virtual decimal ReferencePrice { get; set; }
        public virtual decimal ReferenceMoney { get; set; }
        public virtual decimal ReferenceTax { get; set; }
        public virtual decimal ReferencePriceWithTax { get; set; }
        public virtual decimal ReferenceMoneyWithTax { get; set; }
        public virtual string ReferenceCurrency { get; set; }
        public virtual decimal TaxRate { get; set; }
        public virtual decimal Tax { get; set; }
        public virtual decimal PriceWithTax { get; set; }
        public virtual decimal Money { get; set; }
        public virtual decimal MoneyWithTax { get; set; }
        public virtual string MoneyCurrency { get; set; }
        public virtual DateTime? RenewDate { get; set; }
        public virtual DateTime? Utime { get; set; }
        public virtual string Creater { get; set; }
        public virtual string UpdateUser { get; set; }
        public virtual DateTime? UpdateDate { get; set; }
        public virtual long? BranchId { get; set; }
        public virtual DateTime? CreateTime { get; set; }
    }
}
