using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    /// <summary>One product line of a stock in/out bill.</summary>
    public class StorageOutAndIn : Basic<long>
    {
        public virtual decimal OutNum { get; set; }
        public virtual decimal InNum { get; set; }
        public virtual bool InOrOut { get; set; }
        public virtual DateTime? OperateTime { get; set; }
        public virtual string OperatePeople { get; set; }
        public virtual long StorageId { get; set; }
        public virtual long? SpaceId { get; set; }
        public virtual string ActionBy { get; set; }
        public virtual string ActionByGroup { get; set; }
        public virtual string ActionByGroupName { get; set; }
        public virtual string ActionByName { get; set; }
        public virtual DateTime? ActionTime { get; set; }
        public virtual string ActionUserName { get; set; }
        public virtual long BillId { get; set; }
        public virtual string BillNo { get; set; }
        public virtual string ByGroup { get; set; }
        public virtual int Direction { get; set; }
        public virtual decimal DiscountMoney { get; set; }
        public virtual decimal DiscountRate { get; set; }
        public virtual long? FromId { get; set; }
        public virtual string FromNo { get; set; }
        public virtual decimal InventoryNumber { get; set; }
        public virtual decimal Money { get; set; }
        public virtual decimal Number { get; set; }
        public virtual decimal Price { get; set; }
        public virtual string ProductCategory { get; set; }
        public virtual long ProductId { get; set; }
        public virtual string ProductName { get; set; }
        public virtual string ProductNo { get; set; }
        public virtual string Remark { get; set; }
        public virtual string Standard { get; set; }
        public virtual int State { get; set; }
        public virtual string StorageName { get; set; }
        public virtual long? SupplyId { get; set; }
        public virtual string SupplyName { get; set; }
        public virtual decimal TaxMoney { get; set; }
        public virtual decimal TaxRate { get; set; }
        public virtual decimal TotalMony { get; set; }
        public virtual string Type { get; set; }
        public virtual string Units { get; set; }
        public virtual int Version { get; set; }
        public virtual long Nu1250 { get; set; }
        public virtual long Nu1416 { get; set; }
        public virtual string Nu1012 { get; set; }
        public virtual string Nu2116 { get; set; }
        public virtual decimal Nu1339 { get; set; }
        public virtual string Nu1035 { get; set; }
        public virtual decimal Nu1401 { get; set; }
        public virtual decimal Nu2320 { get; set; }
        public virtual string Nu2452 { get; set; }
    }
}
