/*
 * Goods-related actions of the office controller: a validation helper for goods input, deletion,
 * an inventory placeholder, and paged lists of inventory records and purchases. Each public action
 * first checks a numeric permission code on the user and, if it fails, returns a failure JSON with
 * the not-authorised message instead of running the query. The list actions build a query from the
 * injected factory, narrow it with optional filters, sort it newest-Id-first and page it with
 * ToPagers before serialising it.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.LinqToHqlProvider;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    public partial class OfficeController : BaseController
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private String validGoods(Goods model)
        {
            var msg = "ok";

            // Every failed rule is collected, so the caller gets all problems at once rather than
            // only the first.
            var isValid = new List<String>();

            if (model.TypeId == null)
                isValid.Add("仓库不能为空");

            if (string.IsNullOrEmpty(model.Name))
                isValid.Add("物品名称不能为空");

            if (string.IsNullOrEmpty(model.Unit))
                isValid.Add("计量单位不能为空");

            // If Name and Unit are both empty, two messages come back joined by the full-width
            // semicolon; with no failures the literal "ok" is returned, so callers must compare
            // against it.
            if(isValid.Count>0)
                return string.Join("；", isValid);
            return msg;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost, IgnoreValidateFilter]
        [SysLogFilter("删除物品")]
        public ActionResult GoodsDel(MemberShip user, Goods model, Int64 id)
        {
            // The permission check comes before deletion, so an unauthorised user never reaches
            // Delete.
            if (!user.HasAuthorize(4051003, 0, AuthCheckBehavior.Return))
                return ToJson(false, MELVABEX.Models.Exceptions.MELVABEXErrorCode.NotAuthoriseMsg, "");


            Delete(model);
            return ToJson(true, "删除成功", "");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SysLogFilter("查看库存盘点列表")]
        public ActionResult GoodsInventory()
        {
            // Returns a bare success response with no data.
            return ToJson(true, "", "");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SysLogFilter("查看库存盘点日记")]
        public ActionResult GoodsInventoryLog(
            MemberShip user,
            ICBCRMQueryFactory factory,
            int page = 1,
            int limit = 20)
        {
            IQueryable<GoodsInventory> query;
            if (!user.HasAuthorize(4051100, 0, AuthCheckBehavior.Return))
                return ToJson(false, MELVABEX.Models.Exceptions.MELVABEXErrorCode.NotAuthoriseMsg, "");

            query = factory.Create<GoodsInventory>(true, new DataAuthAdapterMetaData(4051100, "QOA_GOODSINVENTORY", ""));
            // Rows flagged as in the recycle bin are excluded from the log.
            query = query.Where(a => a.InRecycleBin == false);

            // Descending Id puts the newest records first; page and limit default to 1 and 20.
            var pagers = query.OrderByDescending(a => a.Id).ToPagers(page, limit);
            return ToJson(true, "", "", pagers, result => { });
        }

        /// <summary>
        /// 采购申请列表
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SysLogFilter("查看采购历史")]
        public ActionResult GoodsPurchase(
            MemberShip user,
            ICBCRMQueryFactory factory,
            String billNo,
            String name,
            int? state,
            DateTime? purchaseDate1,
            DateTime? purchaseDate2,
            int page = 1,
            int limit = 20)
        {
            IQueryable<GoodsPurchase> query;
            if (!user.HasAuthorize(4053000, 0, AuthCheckBehavior.Return))
                return ToJson(false, MELVABEX.Models.Exceptions.MELVABEXErrorCode.NotAuthoriseMsg, "");
            query = factory.Create<GoodsPurchase>(true, new DataAuthAdapterMetaData(0, "QOA_GOODSINVENTORY", ""));

            // Both null and empty strings skip this filter, so an empty form field does not match
            // only blank bill numbers.
            if (billNo != null && billNo != "")
            {
                query = query.Where(q => q.BillNo == billNo);
            }


            if (name != null && name != "")
            {
                query = query.Where(q => q.Name.Contains(name));
            }

            if (state.HasValue)
            {
                query = query.Where(q => q.State == state);
            }

            // Both date bounds are inclusive and independent, so either one alone gives an
            // open-ended range.
            if (purchaseDate1.HasValue)
            {
                query = query.Where(q => q.PurchaseDate.Value >= purchaseDate1.Value);
            }

            if (purchaseDate2.HasValue)
            {
                query = query.Where(q => q.PurchaseDate.Value <= purchaseDate2.Value);
            }

            var pagers = query.OrderByDescending(a => a.Id).ToPagers(page, limit);

            return ToJson(true, "", "", pagers, result => { });
        }

        /// <summary>
        /// 采购申请列表Json
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SysLogFilter("查看采购申请")]
        public ActionResult GoodsPurchaseView(
            MemberShip user,
            ICBCRMQueryFactory factory,
            String billNo,
            int limit = 500)
        {
            // Passing an empty name and null state and dates skips those filters, leaving only the
            // bill number, on page 1 with up to 500 rows.
            return GoodsPurchase(user, factory, billNo, "", null, null, null, 1, limit);
        }

    }
}
