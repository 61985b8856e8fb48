using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class PurchaseOrder : Basic<long>
    {
        public virtual IList<PurchAccessory> PurchAccessory { get; set; }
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
        public virtual bool? Enable { get; set; }
        public virtual User BuyerAccount { get; set; }
        public virtual Customer Client { get; set; }
        public virtual int? InvoiceType { get; set; }
        public virtual int? RemittanceStatus { get; set; }
        public virtual int? ProductionStatus { get; set; }
        public virtual int? SignStatus { get; set; }
        public virtual int? State { get; set; }
        public virtual int? StorageState { get; set; }
        public virtual string Status { get; set; }
        public virtual decimal? Rate { get; set; }
        public virtual decimal? AdvanceDiscount { get; set; }
        public virtual decimal? TotalOrderAmount { get; set; }
        public virtual decimal? ReceiptOfGoods { get; set; }
        public virtual decimal? OutOfStock { get; set; }
        public virtual decimal? DerateMonry { get; set; }
        public virtual decimal? TaxMonry { get; set; }
        public virtual DispatchInfo DispatchInfo { get; set; }
        public virtual DateTime? ContractDate { get; set; }
        public virtual DateTime? DeliveryPlanDate { get; set; }
        public virtual bool? IsProduct { get; set; }
        public virtual bool? WheatherTicket { get; set; }
        public virtual string PaymentWay { get; set; }
        public virtual string PaymentType { get; set; }
        public virtual string Linkman { get; set; }
        public virtual string Contacts { get; set; }
        public virtual string Clew { get; set; }
        public virtual string Cause { get; set; }
        public virtual string Product { get; set; }
        public virtual string Warranty { get; set; }
        public virtual string Desc { get; set; }
        public virtual string Items { get; set; }
        public virtual string ExpressOut { get; set; }
        public virtual string ExpressIn { get; set; }
        /// <summary>Not stored: the order's receipts (ProductController.PurchaseOrders's export); nothing fills them.</summary>
        public List<ReceiptsBill> Receipts = new List<ReceiptsBill>();
    }
}
