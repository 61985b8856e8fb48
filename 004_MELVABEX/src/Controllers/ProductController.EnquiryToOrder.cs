/*
 * Turns one purchase enquiry into a purchase order. It reserves a bill number through GetBillNo
 * and records it as a ModelTypeID row. It then loads the enquiry and copies its supplier, contact
 * and tag into a new PurchaseOrder, which it submits. Finally it copies each of the enquiry's
 * detail lines into a PurchaseOrderProducts row linked to the order's Id, and submits again.
 */
using MELVABEX.Controllers;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using MELVABEX.Utils;
using Brivenex.QDF.IDAL;
using Brivenex.QDF.LinqToHqlProvider;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    public partial class ProductController:BaseController
    {
        public void saveToPurchaseProduct(ICBCRMQueryFactory factory, long md)
        {
            PurchaseOrder order = null;
            ModelTypeID modelType = new ModelTypeID();
            modelType.TypeId = GetBillNo(factory, BillPrefix.po.ToString(), "PurchaseOrder");
            // The bill number is "po", the year, the two-digit month and day, then the reserved id
            // padded to four digits. For example, id 7 ends in "0007", while ids above 9999 print
            // in full.
            modelType.TypeNo = BillPrefix.po.ToString() + DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00") + modelType.TypeId.ToString("0000");
            modelType.AddTime = DateTime.Now;
            modelType.ModelName = "PurchaseOrder";
            factory.Repository.Save(modelType, null, "");
            // Only enquiries outside the recycle bin match, and FirstOrDefault yields null when
            // none has this id.
            PurchaseEnquirys pmodel = factory.Create<PurchaseEnquirys>(true, new DataAuthAdapterMetaData(5052000L, "PurchaseEnquirys", "")).FirstOrDefault(a => !a.InRecycleBin && a.Id == md);
            order = new PurchaseOrder();
            order.BillNo = modelType.TypeNo;
            order.DeliveryTime = DateTime.Now;
            order.SupplyId = pmodel.SupplyId;
            order.SupplyName = pmodel.SupplyName;
            order.ContactsId = pmodel.ContactsId;
            order.ContactsName = pmodel.ContactsName;
            order.StorageId = 0;//空
            order.StorageName = "";
            order.PurchaseOrderTag = pmodel.EnquiryTag;
            order.ActionTime = DateTime.Now;
            order.PayMoney = 0;
            order.CurPayMoney = 0;
            // The order is saved and submitted before the detail loop reads order.Id for each
            // product row.
            factory.Repository.Save(order, null, "");
            ((ITranRepository)factory.Repository).SubmitChange();
            // When the enquiry has no detail lines, the order is left with no products.
            List<PurchaseDetail> details = factory.Create<PurchaseDetail>(true, new DataAuthAdapterMetaData(5052000L, "PurchaseEnquirys", "")).Where(p => p.enquiryId == pmodel.Id).ToList();
            details.ForEach(ps =>
            {
                PurchaseOrderProducts p = new PurchaseOrderProducts();
                p.OrderId = order.Id;
                p.ProductId = ps.productId;
                p.ProductNo = ps.productNo;
                p.Unit = ps.unit;
                p.ProductName = ps.productName;
                p.ProductSku = ps.productSku;
                p.StorageId = 0;
                p.Number = ps.number;
                // Only the quantity comes from the enquiry, while price, delivered count and
                // discount start at zero.
                p.Money = 0;
                p.noOfDelivered = 0;
                p.Discount = 0;
                factory.Repository.Save(p, null, "");
            });
            ((ITranRepository)factory.Repository).SubmitChange();
        }
    }
}
