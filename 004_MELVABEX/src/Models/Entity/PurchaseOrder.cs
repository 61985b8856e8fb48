using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class PurchaseOrder : Basic<long>
    {
        public virtual DateTime? ActionTime { get; set; }
        public virtual string Address { get; set; }
        public virtual decimal BeReceivedMoney { get; set; }
        public virtual string BillNo { get; set; }
        public virtual long? BranchId { get; set; }
        public virtual string Company { get; set; }
        public virtual long? ContactsId { get; set; }
        public virtual string ContactsName { get; set; }
        public virtual string ContractName { get; set; }
        public virtual decimal ContractNumber { get; set; }
        public virtual decimal CurPayMoney { get; set; }
        public virtual string Curreny { get; set; }
        public virtual DateTime? DeliveryTime { get; set; }
        public virtual string DocumentationState { get; set; }
        public virtual decimal ExchargeRate { get; set; }
        public virtual decimal Freight { get; set; }
        public virtual string ModeOfSettlement { get; set; }
        public virtual string OrderState { get; set; }
        public virtual decimal PayMoney { get; set; }
        public virtual int PaymentMethod { get; set; }
        public virtual string PurchaseOrderTag { get; set; }
        public virtual int Purchase_State { get; set; }
        public virtual string ReceiptAddress { get; set; }
        public virtual string ReceiptContactTel { get; set; }
        public virtual string ReceiptContacts { get; set; }
        public virtual int ReceiptMethod { get; set; }
        public virtual DateTime? ReceiptTime { get; set; }
        public virtual string SourceFormNo { get; set; }
        public virtual string StageItemName { get; set; }
        public virtual decimal StageItemNumber { get; set; }
        public virtual long StorageId { get; set; }
        public virtual string StorageName { get; set; }
        public virtual decimal Subscription { get; set; }
        public virtual string Supplier { get; set; }
        public virtual long? SupplyId { get; set; }
        public virtual string SupplyName { get; set; }
        public virtual decimal TopPayMoney { get; set; }
        public virtual int TransportationMethod { get; set; }
        public virtual string Source { get; set; }
        public virtual int Purchase_Status { get; set; }
        public virtual decimal Purchase_PayMoney { get; set; }
        public virtual decimal Purchase_Money { get; set; }
    }
}
