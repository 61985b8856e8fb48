/*
 * Serves the finance controller's JSON endpoints for receipt/expense bills (ReceiptsBill) and
 * their account-book detail lines, plus a paged currency list. Read endpoints query through the
 * injected factory. Write endpoints fill the bound bill's detail, deleted-detail and write-off
 * collections from the request, persist the bill header, and then run the matching detail step.
 * Delete is a soft delete that sets InRecycleBin and then runs DoDeleteDetail. Each edit, delete
 * and single-bill read first checks a permission code on the member and returns a failure JSON
 * without touching data when the check fails.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.LinqToHqlProvider;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 财务管理之-收款支出管理
    /// </summary>
    public partial class FinancialAffairsController : BaseController
    {
        #region  支出单列表

        /// <summary>
        /// 根据订单获取所有的支出单列表
        /// </summary>
        /// <param name="factory">工厂方法</param>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [SysLogFilter("查询支出单列表", 0)]
        public ActionResult ReceiptsBillByOrderId(ICBCRMQueryFactory factory,MemberShip memberShip, long? id)
        {
            // Returns every bill of the order that is not in the recycle bin, with no permission
            // check and no paging.
            var query = factory.Create<ReceiptsBill>(true).Where(r => r.OrderId == id&&r.InRecycleBin==false);   
            var model1 = query.ToList();       
            return ToJson(true, "", "success", model1);
        }

        #endregion

        #region 支出单列表

        /// <summary>
        /// 获取支出单信息
        /// </summary>
        /// <param name="factory">工厂方法</param>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [SysLogFilter("查询支出单", 0)]
        public ActionResult GetReceiptsBill(ICBCRMQueryFactory factory, MemberShip memberShip, long id)
        {
            bool success = false;
            ReceiptsBill model = new ReceiptsBill();
            // success carries the permission result into every response below, so a caller without
            // permission gets success false and an empty new bill.
            success = memberShip.HasAuthorize(7020002, 0, AuthCheckBehavior.Return);   //验证权限-财务管理-收支记录

            if (!success)
            {
                return ToJson(success, "", "success", model);
            }

            var query = factory.Create<ReceiptsBill>(false);
            // The id is compared with OrderId, not the bill Id, and only the first non-recycled
            // bill of that order is returned.
            model = query.Where(r => r.InRecycleBin == false && r.OrderId == id).FirstOrDefault();
            if (model == null)
            {
                // No bill for the order still answers with success true and a null model.
                return ToJson(success,"","success", model);
            }
            var detailquery = factory.Create<AccountBook>(false);
            // Detail lines are matched by the bill's Id through AccountBook.ReceiptBill, skipping
            // recycled lines.
            List<AccountBook> details = (from d in detailquery
                                         where d.ReceiptBill == model.Id && d.InRecycleBin == false
                                         select d).ToList();
            // With no details the response is the same bill as the later path, only without
            // anything appended.
            if(details.Count <= 0)
            {
                return ToJson(success, "", "success", model);//查看是否有详情
            }
            model.ReceiptsDetail.AddRange(details);
            return ToJson(success, "", "success", model);
        }

        #endregion

        #region  获取 收款支出编号

        /// <summary>
        /// 获取 收款支出编号
        /// </summary>
        /// <param name="factory">工厂方法</param>
        /// <param name="prdfix">单号前缀</param>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult GetReceiptsAutoCode(ICBCRMQueryFactory factory, string prdfix)
        {
            string strDate = DateTime.Now.ToString("yyMM");
            var query = factory.Create<ReceiptsBill>(false);
            // The sequence is the count of bill numbers containing the current yyMM text anywhere,
            // so 12 matching bills give sequence 13 and the number prefix + yyMM + "0013"; PadLeft
            // never truncates, so a count of 10000 yields five digits.
            int maxCode = query.Count(r => r.No.Contains(strDate));
            string No = prdfix + strDate + (maxCode + 1).ToString().PadLeft(4, '0');
            return ToJson(true, "", "success", new { id = No });
        }

        #endregion

        #region  新增 收款支出

        /// <summary>
        /// 新增 收款支出
        /// </summary>
        /// <param name="factory">工厂方法</param>
        [HttpPost]
        [SysLogFilter("新增收款单/支出单", 0)]
        public ActionResult ReceiptsAdd(ICBCRMQueryFactory factory, ReceiptsBill model, MemberShip memberShip, List<AccountBook> ReceiptsDetailList, List<AccountBook> ReceiptsDetailDelList, List<ARAPWriteOff> writeOffList)
        {
            // Adding uses permission code 7020002, the same code as the single-bill read, while
            // update and delete use their own codes.
            bool success = memberShip.HasAuthorize(7020002, 0, AuthCheckBehavior.Return);      
            if(success)
            {
                // A missing detail list is replaced by an empty one because List.AddRange throws
                // on null.
                model.ReceiptsDetail.AddRange(ReceiptsDetailList ?? new List<AccountBook>());
                model.ReceiptsDetailDel = ReceiptsDetailDelList;
                model.WriteOff = writeOffList;
                // The header is saved first, so DoSaveDetail runs against the already saved bill
                // with the detail, deleted-detail and write-off collections set above.
                model.Save(null);
                model.DoSaveDetail();
            }
            return ToJson(success, success ? "新增成功" : "新增失败", "success");
        }

        #endregion

        #region  修改 收款支出

        /// <summary>
        /// 修改 收款支出
        /// </summary>
        /// <param name="factory">工厂方法</param>
        [SysLogFilter("编辑收款单/支出单", 0)]
        [HttpPost]
        public ActionResult ReceiptsUpdate(ICBCRMQueryFactory factory, ReceiptsBill model, MemberShip memberShip, long Id, List<AccountBook> ReceiptsDetailList, List<AccountBook> ReceiptsDetailDelList, List<ARAPWriteOff> writeOffList, List<long> delWOIdList)
        {
            // Update uses permission code 7020003.
            bool success = memberShip.HasAuthorize(7020003, 0, AuthCheckBehavior.Return);
            if (success)
            {
                model.ReceiptsDetail.AddRange(ReceiptsDetailList ?? new List<AccountBook>());
                model.ReceiptsDetailDel = ReceiptsDetailDelList;
                model.WriteOff = writeOffList;   //收付款核销记录
                // Ids of write-off records to remove are handed over with the new write-off list,
                // so DoUpdateDetail can handle both after the header update.
                model.WriteOffIdsDel = delWOIdList;
                model.Update();
                model.DoUpdateDetail();
            }
            return ToJson(success, success ? "修改成功" : "修改失败", "success");
        }

        #endregion

        #region 删除 收款支出

        /// <summary>
        /// 删除 收款支出
        /// </summary>
        [SysLogFilter("删除收款单/支出单", 0)]
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult ReceiptsDel(ICBCRMQueryFactory factory, ReceiptsBill model, long id, MemberShip memberShip)
        {
            bool success = false;
            // Both delete endpoints share permission code 7020004.
            success = memberShip.HasAuthorize(7020004, 0, AuthCheckBehavior.Return);    
            
            if (!success)
            {
                return ToJson(success, "删除失败", "success");
            }

            // The bill comes from model binding, and deletion only flags it as recycled before the
            // detail step runs.
            model.InRecycleBin = true;
            model.Update();
            model.DoDeleteDetail();

            // Past the permission guard success is true, so the success message is always the one
            // sent.
            return ToJson(success,  success ? "删除成功" : "删除失败", "success");
        }

        /// <summary>
        /// 删除 支出单
        /// </summary>
        [SysLogFilter("删除支出单", 0)]
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult ReceiptsDelById(ICBCRMQueryFactory factory, long id, MemberShip memberShip)
        {
            bool success = false;
            success = memberShip.HasAuthorize(7020004, 0, AuthCheckBehavior.Return);    
            
            if (!success)
            {
                return ToJson(success, "删除失败", "success");
            }
            // Only a bill not yet in the recycle bin is found, so deleting an unknown or already
            // recycled id changes nothing yet still reports success.
            var model = factory.Create<ReceiptsBill>(false).Where(r => r.InRecycleBin == false && r.Id == id).FirstOrDefault();
            if (model != null)
            {
                model.InRecycleBin = true;
                model.Update();
                model.DoDeleteDetail();
            }
            return ToJson(success, success ? "删除成功" : "删除失败", "success");
        }
        
        #endregion


        #region  获取 币种列表

        /// <summary>
        /// 获取 币种列表
        /// </summary>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [SysLogFilter("查看币种汇率列表", 0)]
        public ActionResult CurrencyList(ICBCRMQueryFactory factory, MemberShip memberShip, int pageIndex = 1, int pageSize = 20)
        {
            var query = factory.Create<Currency>(false);
            // Currencies are ordered by Sort, highest first, and paged from pageIndex 1 with 20
            // rows per page unless the request says otherwise.
            var list = query.OrderByDescending(c => c.Sort).ToPagers(pageIndex, pageSize); ;

            return ToJson(true, "", "success", list);
        }

        #endregion
    }
}
