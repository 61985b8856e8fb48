/*
 * Controller actions that edit, re-flag and delete purchase orders through the injected query
 * factory and repository. The update, payment and delete actions check the member's permission
 * first and reply with a JSON message; the two storage-state actions return nothing. Order lookups
 * skip rows flagged InRecycleBin, the flag the delete action sets. Changes to loaded orders are
 * saved with SaveOrUpdate followed by SubmitChange.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Utils;
using MELVABEX.Models;
using System.Linq.Expressions;
using MELVABEX.Models.Entity;
using System.Security.Cryptography;
using MELVABEX.Utility;

namespace MELVABEX.Controllers
{
    public partial class ProductController : BaseController
    {
        #region 采购订单
        /// <summary>
        /// 修改订单
        /// </summary>
        [SysLogFilter("编辑采购订单")]
        public ActionResult PurchaseOrderUpdate(ICBCRMQueryFactory factory, MemberShip memberShip, PurchaseOrder model, long id)
        {
            // A failed permission check returns a failure message before the order is touched.
            if (!memberShip.HasAuthorize(5052003, 0, AuthCheckBehavior.Return))
            {
                return ToJson(false, "您没有操作权限!", "", null, null);
            }
            // The request-bound model is saved through its own Update, with no lookup by id here.
            model.Update();
            return ToJson(true, "操作成功", "", null, null);
        }

        /// <summary>
        /// 修改采购订单付款状态
        /// </summary>
        [SysLogFilter("编辑采购订单付款状态")]
        public ActionResult PurchaseOrderUpdateByMoney(ICBCRMQueryFactory factory, MemberShip memberShip, long id, long money, int type)
        {
            if (!memberShip.HasAuthorize(5052003, 0, AuthCheckBehavior.Return))
            {
                return ToJson(false, "您没有操作权限!", "", null, null);
            }
            //id数据检测
            var model = factory.Create<PurchaseOrder>().Where(o => o.InRecycleBin == false && o.Id == id).FirstOrDefault();
            if (model != null)
            {
                // Type 0 sets status 1, type 1 sets status 0, type 2 recomputes the paid amount
                // with CommonSub, and any other type recomputes it with CommonSum and sets status
                // 2.
                if (type == 0)
                {
                    model.Purchase_Status = 1;
                }
                else if (type == 1)
                {
                    model.Purchase_Status = 0;
                }
                else if (type == 2)
                {
                    model.Purchase_PayMoney = CommonSub.Subtract(model.Purchase_PayMoney, money);
                }
                else
                {
                    model.Purchase_PayMoney = CommonSum.Sum(model.Purchase_PayMoney, money);
                    model.Purchase_Status = 2;
                }
                // Both checks run after the type branch and override it, the later one winning:
                // with Purchase_Money 1000, a paid amount of 1000 ends at status 2 even for type
                // 1, and a paid amount of 0 against Purchase_Money 0 passes both checks and ends
                // at 2.
                if (model.Purchase_PayMoney == 0)
                {
                    model.Purchase_Status = 0;
                }
                if (model.Purchase_PayMoney >= model.Purchase_Money)
                {
                    model.Purchase_Status = 2;
                }

                factory.Repository.SaveOrUpdate(model);

                factory.Repository.SubmitChange();
            }
            // Success is reported even when no order matched, in which case nothing is saved.
            return ToJson(true, "操作成功", "", null, null);
        }

        [SysLogFilter("编辑采购订单入库状态")]
        public void PurchaseOrderUpdateByPutStorage(ICBCRMQueryFactory factory, MemberShip memberShip, long id)
        {
            //id数据检测
            var model = factory.Create<PurchaseOrder>().Where(o => o.InRecycleBin == false && o.Id == id).FirstOrDefault();
            // Product lines are matched on OrderId alone and are loaded before the order is
            // checked for null.
            var products = factory.Create<PurchaseOrderProducts>().Where(o => o.OrderId == id).ToList();
            int ProductCount = 0;
            int PutStorageCount = 0;
            if (model != null)
            {
                products.ForEach(p => ProductCount += p.Count);
                // State 4 is written only when the summed Count of all lines exceeds
                // PutStorageCount as initialised above.
                if (ProductCount > PutStorageCount)
                {
                    model.Purchase_State = 4;
                    factory.Repository.SaveOrUpdate(model);
                    factory.Repository.SubmitChange();
                }
            }
        }

        [SysLogFilter("编辑采购订单入库状态")]
        public void PutStorageState(ICBCRMQueryFactory factory, MemberShip memberShip, string id)
        {
            // The order is found by its BillNo rather than its Id, still ignoring recycled orders.
            var model = factory.Create<PurchaseOrder>().Where(o => o.InRecycleBin == false && o.BillNo == id).FirstOrDefault();
            if (model != null)
            {
                var products = factory.Create<PurchaseOrderProducts>().Where(o => o.OrderId == model.Id).ToList();

                int ProductCount = 0;
                int PutStorageCount = 0;

                products.ForEach(p => ProductCount += p.Count);
                if (PutStorageCount == 0)
                {
                    model.Purchase_State = 0;
                }
                else if (ProductCount > PutStorageCount)
                {
                    model.Purchase_State = 2;
                }
                else
                {
                    model.Purchase_State = 3;
                }
                factory.Repository.SaveOrUpdate(model);
                factory.Repository.SubmitChange();
            }
        }

        /// <summary>
        /// 删除订单
        /// </summary>
        [SysLogFilter("删除采购订单")]
        public ActionResult PurchaseOrderDel(ICBCRMQueryFactory factory, MemberShip memberShip, PurchaseOrder model, long id)
        {
            if (!memberShip.HasAuthorize(5052004, 0, AuthCheckBehavior.Return))
            {
                return ToJson(false, "您没有操作权限!", "", null, null);
            }
            // States 1 and 2 are refused as tied to budget use and states above 2 cannot be
            // deleted, so only state 0 or lower is soft-deleted; state 3, for example, is refused
            // below.
            if (model.Purchase_State > 0 && model.Purchase_State <= 2)
            {
                return ToJson(false, "采购订单已关联预算使用", "", null, null);
            }

            if (model.Purchase_State <= 2)
            {
                // Deletion only sets the flag, so lookups filtering on InRecycleBin stop finding
                // the order.
                model.InRecycleBin = true;
                model.Update();
            }
            else
            {
                if (model.Purchase_State > 2)
                {
                    return ToJson(false, "采购订单不能删除", "", null, null);
                }
            }
            return ToJson(true, "删除成功", "", null, null);
        }
        #endregion
    }
}
