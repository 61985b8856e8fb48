/*
 * Controller actions for purchase receipts, purchase orders and purchase put-in-storage bills,
 * replying through ToJson. List and detail actions query with factory.Create, sometimes scoped by
 * a data-authorization adapter, then narrow with LINQ filters before materializing or paging. In
 * the list and detail actions, permission checks run inside the ToJson callback and only append
 * notices to the reply message. The storage-bill delete action checks permission up front and
 * returns early when it fails.
 */
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Linq.Expressions;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.LinqToHqlProvider;
using System;
using System.Dynamic;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 产品模块
    /// </summary>
    public partial class ProductController : BaseController
    {
        /// <summary>
        //  删除支出单
        /// </summary>
        [SysLogFilter("删除支出单")]
        public ActionResult ReceiptsDelById(ICBCRMQueryFactory factory, MemberShip memberShip, ReceiptsBill model, long id)
        {
            bool myData = false;
            // Only bills not already in the recycle bin match, so a second delete of the same id
            // finds nothing and reports failure.
            ReceiptsBill entity = factory.Create<ReceiptsBill>().FirstOrDefault(q => q.InRecycleBin == false && q.Id == id);
            if (entity != null)
            {
                // Deletion is soft: the row stays and is only flagged as being in the recycle bin.
                entity.InRecycleBin = true;
                factory.Repository.Update(entity, "", null);
                // SubmitChange persists the update queued by Update; myData becomes true only
                // after it returns.
                factory.Repository.SubmitChange();
                myData = true;
            }
            return ToJson(myData, myData == true ? "删除成功" : "删除失败");
        }

        /// <summary>
        /// 产品采购->采购订单查看明细
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [SysLogFilter("查看采购产品明细")]
        public ActionResult GetPurchaseOrderProducts(ICBCRMQueryFactory factory, MemberShip memberShip, long id)
        {
            // Returns all product lines of the order as a list without paging.
            var models = factory.Create<PurchaseOrderProducts>(true, null).Where(q => q.OrderId == id).ToList();
            return ToJson(true, "", "", models);
        }
        /// <summary>
        /// 产品采购->采购订单缴费
        /// </summary>
        /// <returns></returns>
        public ActionResult PayPurchase(ICBCRMQueryFactory factory, MemberShip memberShip)
        {
            // Does no work and always replies with success and an empty message.
            return ToJson(true, "", "");
        }

        /// <summary>
        //  采购入库列表
        /// </summary>
        [SysLogFilter("查看采购入库")]
        public ActionResult PurchasePutStorage(ICBCRMQueryFactory factory, MemberShip memberShip, string keyword, int? dateTimes, string begindate, string enddate, int pageSize = 20, int pageIndex = 1)
        {
            string type = "采购入库";
            // Only in-storage bills of the purchase type that are not in the recycle bin are
            // listed, scoped through the adapter on CreateById.
            var myData = factory.Create<StorageOutAndInBill>(true, new DataAuthAdapterMetaData(5054000, "CreateById")).Where(q => q.InRecycleBin == false && q.Type == type);
            if (!string.IsNullOrEmpty(keyword))
            {
                // A keyword matches either the supplier name or the bill number.
                myData = myData.Where(q => q.SupplyName.Contains(keyword) || q.BillNo.Contains(keyword));
            }
            // Year and month of the previous month are derived from the same AddMonths call, so in
            // January the previous month resolves to 12 of the prior year.
            int toMonth = DateTime.Now.Month;
            int toYear = DateTime.Now.Year;
            int yestMonth = DateTime.Now.AddMonths(-1).Month;
            int yestYear = DateTime.Now.AddMonths(-1).Year;
            #region
            if (dateTimes.HasValue)
            {
                DateTime begin = DateTime.Now;
                DateTime end = DateTime.Now;
                switch (dateTimes.Value)
                {
                    case 0://本月
                        myData = myData.Where(q => q.ActionTime.Year == toYear && q.ActionTime.Month == toMonth);
                        break;
                    case 1://上月
                        myData = myData.Where(q => q.ActionTime.Year == yestYear && q.ActionTime.Month == yestMonth);
                        break;
                    case 2://自定义时间
                        // An unparsable or missing begin date leaves the range open at the start
                        // instead of failing.
                        if (DateTime.TryParse(begindate, out begin))
                        {
                            myData = myData.Where(q => q.ActionTime >= begin);
                        }
                        // Appending 23:59:59 makes the end date inclusive of its whole day; an
                        // empty or unparsable value leaves the range open at the end.
                        if (!string.IsNullOrEmpty(enddate) && DateTime.TryParse(enddate + " 23:59:59", out end))
                        {
                            myData = myData.Where(q => q.ActionTime <= end);
                        }
                        break;
                    // Any other dateTimes value applies no date filter.
                    default://没有筛选条件
                        break;
                }
            }
            #endregion

            // Paging runs after all filters, so page counts reflect the filtered set.
            var models = myData.ToPagers(pageIndex, pageSize);
            return ToJson(true, "", "", models, (m) =>
            {
                #region 判断 begin
                // Missing rights do not hide rows; they only add notices to the reply message.
                var isDeetail = memberShip.HasAuthorize(5054002);
                var isDelete = memberShip.HasAuthorize(5054004);

                if (!isDeetail)
                {
                    m.Message += ("您没有查看明细的权限");
                }

                if (!isDelete)
                {
                    m.Message += ("您没有删除采购入库的权限");
                }
                #endregion
            });
        }
        /// <summary>
        //  采购入库删除
        /// </summary>
        [SysLogFilter("删除采购入库单")]
        public ActionResult PurchasePutStorageDelete(ICBCRMQueryFactory factory, MemberShip memberShip, StorageOutAndInBill model, long id)
        {
            string purchase = "退货";
            // AuthCheckBehavior.Return makes the check yield false rather than act on its own, so
            // the early reply below handles refusal.
            var isDeatil = memberShip.HasAuthorize(5054004, 0, AuthCheckBehavior.Return);

            if (!isDeatil)
            {
                return ToJson(false, "你没有授权");
            }

            var isAdd = model.BillNo;


            // Bill numbers containing the return marker get a reply with the success flag set and
            // a message that such bills cannot be deleted; every other bill falls through to a
            // failure reply.
            if (isAdd.Contains(purchase))
            {
                return ToJson(true, "退货不可删除.");
            }

            return ToJson(false, "删除失败");
        }
        /// <summary>
        /// 采购入库->采购入库单查看明细方法
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [SysLogFilter("查看采购入库明细")]
        public ActionResult GetPurchasePutStorageByBillId(ICBCRMQueryFactory factory, MemberShip memberShip, long id)
        {
            var models = factory.Create<StorageOutAndIn>(true, new DataAuthAdapterMetaData(5054000, "CreateById")).Where(q => q.BillId == id).ToList();
            return ToJson(true, "", "", models, (m) =>
            {
                #region 判断 begin

                // Each item is checked against its own product and storage id, so the message can
                // collect one notice per missing right per item.
                foreach (var item in models)
                {
                    var productOrNot = memberShip.HasAuthorize(101000, item.ProductId, AuthCheckBehavior.Return);
                    var stroageOrNot = memberShip.HasAuthorize(201000, item.StorageId, AuthCheckBehavior.Return);
                    if (!productOrNot)
                    {
                        m.Message += ("您没有查看" + item.ProductName + "的权限");
                    }
                    if (!stroageOrNot)
                    {
                        m.Message += ("您没有查看" + item.StorageName + "的权限");
                    }
                }

                #endregion
            });
        }

        /// <summary>
        /// 采购->采购退货无用方法
        /// </summary>
        /// <returns></returns>
        public ActionResult ReturnedPurchase(ICBCRMQueryFactory factory, MemberShip memberShip)
        {
            // Does no work and always replies with success and an empty message.
            return ToJson(true, "", "");
        }
    }
}
