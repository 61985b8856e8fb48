/*
 * Handles product stock actions and returns JSON results. The actions record a warehouse
 * transfer's arrival, run the gain and loss permission checks, and create a stocktaking order from
 * a list of counted items. Each action first checks a permission code on the member and returns a
 * failure JSON with a message when that permission is missing or the input is invalid. Recording
 * an arrival loads the transfer, its incoming stock rows and its inbound bill, then passes the
 * transfer and rows to the bill's AddTransTotal. Stocktaking sums the item counts into the order
 * header, saves the order, then attaches the items.
 */
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Common.Logging;
using FluentValidation.Validators;
using NHibernate.Criterion;
using NHibernate.Transform;
using NPOI.HSSF.Util;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 物品控制器
    /// </summary>
    public partial class ProductController : BaseController
    {

        /// <summary>
        /// 添加仓库调拨到达
        /// </summary>
        /// <param name="id">调拨单ID</param>
        /// <param name="arrivaltime">到达时间</param>
        [SysLogFilter("更新仓库调拨到达")]
        public ActionResult ProductTransferArriva(ICBCRMQueryFactory factory, MemberShip memberShip, long id = 0, string arrivaltime = "")
        {
            if (!memberShip.HasAuthorize((long)AuthorizationCode.仓库调拨到达))
                return ToJson(false, "没有添加仓库调拨到达的权限", "");

            if (id == 0)
                return ToJson(false, "缺少必要参数", "");

            // FirstOrDefault gives null for an unknown id, which leads to the not-exist reply
            // below.
            StorageTrans transdata = factory.Create<StorageTrans>()
                .Where<StorageTrans>(p => p.StorageTransId == id).FirstOrDefault();//收货订单 (the convention keys StorageTrans on StorageTransId)

            if (transdata == null)
                return ToJson(false, "该收货订单不存在", "");

            // State 2 is the value this method assigns on success, so a transfer already marked as
            // arrived is refused here.
            if (transdata.State == 2)
                return ToJson(false, "该收货订单还未确认收货", "");

            // Only rows of the transfer's inbound bill that are outside the recycle bin and have
            // state 3 are passed to the bill's total.
            List<StorageOutAndIn> productStoragesIn = factory.Create<StorageOutAndIn>()
                   .Where(p => p.InRecycleBin == false && p.BillId == transdata.BillInId)
                   .Where(p => p.State == 3).ToList();//收货订单对应的调入仓库物品

            // An empty arrival time means now. Otherwise it must parse with Convert.ToDateTime,
            // and a parse failure returns before any field of the transfer is changed.
            if (string.IsNullOrEmpty(arrivaltime))
            {
                transdata.ArrivaTime = DateTime.Now;
            }
            else
            {
                DateTime arrtime = new DateTime();
                try
                {
                    arrtime = Convert.ToDateTime(arrivaltime);
                    transdata.ArrivaTime = arrtime;
                }
                catch
                {
                    return ToJson(false, "请输入正确的到达时间", "");
                }
            }

            transdata.AddTime = DateTime.Now;
            transdata.AddBy = memberShip.Current;
            transdata.State = 2;

            // First throws if no bill has the transfer's BillInId. The repository is set on the
            // bill before AddTransTotal is called on it.
            var billrefer = factory.Create<StorageOutAndInBill>()
                .Where<StorageOutAndInBill>(p => p.Id == transdata.BillInId).First();
            billrefer.SetRepository(factory.NRepository);
            billrefer.AddTransTotal(transdata, productStoragesIn);

            return ToJson(true, "", "");
        }


        /// <summary>
        /// 添加仓库报盈
        /// </summary>
        [SysLogFilter("盘点报盈")]
        public ActionResult ProductStorageCheckGain(ICBCRMQueryFactory factory, MemberShip memberShip)
        {
            if (!memberShip.HasAuthorize((long)AuthorizationCode.添加盘点报盈))
                return ToJson(false, "没有添加盘点报盈的权限", "");

            // Only the permission check runs here; success is returned with no further work.
            return ToJson(true, "", "");
        }

        /// <summary>
        /// 添加仓库报亏
        /// </summary>
        [SysLogFilter("盘点报亏")]
        public ActionResult ProductStorageCheckLoss(ICBCRMQueryFactory factory, MemberShip memberShip)
        {
            if (!memberShip.HasAuthorize((long)AuthorizationCode.添加盘点报亏))
                return ToJson(false, "没有添加盘点报亏的权限", "");

            // As with gain, only the permission check runs before success is returned.
            return ToJson(true, "", "");
        }


        /// <summary>
        /// 添加盘点订单
        /// </summary>
        [SysLogFilter("添加盘点")]
        public ActionResult ProductStorageAddInventory(ICBCRMQueryFactory factory, MemberShip memberShip, StorageCheck model, List<StorageInventory> inlist)
        {
            if (!memberShip.HasAuthorize((long)AuthorizationCode.添加盘点))
                return ToJson(false, "没有添加盘点的权限", "");

            // A null list and an empty list are both rejected with the same message.
            if (inlist == null)
                return ToJson(false, "物品不能为空", "");

            if (inlist.Count == 0)
                return ToJson(false, "物品不能为空", "");

            List<long> productids = new List<long>();
            decimal accounttotal = 0;
            decimal realtotal = 0;
            decimal rtprofit = 0;
            decimal rtloss = 0;
            decimal realtot = 0;

            foreach (var si in inlist)
            {
                // Find returns 0 when the id is not yet in the list, so each product id is added
                // once and ProductNumber counts distinct products.
                long Id = productids.Find(p => p == si.ProductId);
                if (Id == 0)
                    productids.Add(si.ProductId);

                accounttotal += si.AccountNumber;
                realtotal += si.RealNumber;
                // Each item adds its real count minus the size of its difference; for example,
                // real 10 with difference -3 adds 7.
                realtot += si.RealNumber - Math.Abs(si.Differences);

                // Positive differences add to profit and negative ones add to loss, both as
                // absolute values: +2 and -3 give profit 2 and loss 3, and zero adds to neither.
                if (si.Differences > 0)
                    rtprofit += Math.Abs(si.Differences);

                if (si.Differences < 0)
                    rtloss += Math.Abs(si.Differences);
            }

            var currentUser = memberShip.Current;

            model.ActionTime = DateTime.Now;
            model.InventoryNo = model.GetCheckNo("PD");
            model.ProductNumber = productids.Count();
            model.AccountNumber = accounttotal;
            model.RealNumber = realtotal;
            // The header difference is real total minus account total; for example, 12 real
            // against 15 on account gives -3.
            model.Differences = model.RealNumber - model.AccountNumber;
            model.Profit = rtprofit;
            model.Loss = rtloss;
            // The decimal sum is cast to int, which drops any fraction.
            model.Flat = (int)realtot;
            model.AddBy = currentUser;

            long uid;
            // When ActionBy does not parse as a positive number, ActionBy and ActionByGroup are
            // kept as posted.
            if (long.TryParse(model.ActionBy, out uid) && uid > 0)
            {
                // ActionBy (a user id) is loaded again from the database. If the id matches no user,
                // ActionBy becomes null and the group name is empty.
                User actionBy = factory.Create<User>()
                    .Where(p => p.Id == uid).FirstOrDefault();

                model.ActionBy = actionBy == null ? null : actionBy.Id.ToString();
                model.ActionByGroup = actionBy == null || actionBy.Group == null ? "" : actionBy.Group.Name;
            }

            // The order is saved before its items are added through AddList.
            model.Save();
            model.AddList(inlist);
            return ToJson(true, "添加盘点订单成功", "");
        }

        /// <summary>
        /// 采购询价 入库
        /// </summary>
        public ActionResult PurchaseEnquiry()
        {
            return View();
        }
    }
}
