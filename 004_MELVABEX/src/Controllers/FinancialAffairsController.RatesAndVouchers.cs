/*
 * Handles the finance centre's currency rates, bill vouchers and receivable/payable review lists,
 * each action answering with a JSON envelope built by ToJson (success flag, message, then optional
 * data). Currency and bill writes act directly on the model-bound entity through its own Save,
 * Update or Delete, so no lookup happens here first. The bill writes check the current member's
 * DataAuthority.User right before touching data. The lookup actions query through the injected
 * ICBCRMQueryFactory. Both review-list actions hand all their filters to ARAP and differ only in
 * the authority code they pass.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Data;
using System.Web.Mvc;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 财务中心
    /// </summary>
    public partial class FinancialAffairsController : BaseController
    {
        #region 币种汇率
        /// <summary>
        /// 币种汇率新增
        /// </summary>
        /// <param name="model">币种实体</param>
        /// <returns>JSON</returns>
        [HttpPost]
        [SysLogFilter("新增币种汇率")]
        public ActionResult CurrencyAdd(Currency model)
        {
            // Any exception thrown by Save is caught, and its message is sent back as a failed
            // JSON result, so the client always gets a reply.
            try
            {
                model.Save();
                return ToJson(true, "保存成功", "", null, null);
            }
            catch (Exception ex)
            {
                return ToJson(false, ex.Message, "", null, null);
            }
        }

        /// <summary>
        /// 币种汇率编辑
        /// </summary>
        /// <param name="model">币种实体</param>
        /// <returns>JSON</returns>
        [HttpPost]
        [SysLogFilter("编辑币种汇率")]
        public ActionResult CurrencyEdit(Currency model, long id)
        {
            try
            {
                // The bound model carries its own values into Update, and failures come back as a
                // JSON message just as in CurrencyAdd.
                model.Update();
                return ToJson(true, "保存成功", "", null, null);
            }
            catch (Exception ex)
            {
                return ToJson(false, ex.Message, "", null, null);
            }
        }

        /// <summary>
        /// 删除币种汇率
        /// </summary>
        /// <param name="id">币种ID</param>
        /// <returns>JSON</returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [SysLogFilter("删除币种汇率")]
        public ActionResult CurrencyDel(Currency model, long id)
        {                      
            // There is no try/catch here, so an exception from Delete is not turned into a JSON
            // failure by this action; success is returned only once Delete has returned.
            model.Delete();
            return ToJson(true, "删除成功", "", null, null);
        }

        #endregion

        #region 票据凭证管理

        /// <summary>
        /// 新增票据凭证
        /// </summary>
        /// <param name="model">票据凭证实体</param>
        /// <returns>JSON</returns>
        [HttpPost]
        [SysLogFilter("新增票据凭证")]
        public ActionResult BillAdd(ICBCRMQueryFactory factory, Bill model, MemberShip curr)
        {
            //===权限验证===
            bool hasUserAuth = curr.HasAuthorize((long)DataAuthority.User, 0, AuthCheckBehavior.Return);
            // With AuthCheckBehavior.Return the check hands back a bool, so a member without the
            // right gets the NOAUTHMESSAGE JSON from the else branch and Save is never reached.
            if (hasUserAuth)
            {
                model.Save();
                return ToJson(true, "保存成功", "", null, null);
            }
            else
            {
                return ToJson(false, NOAUTHMESSAGE, "", null, null);
            }
        }

        /// <summary>
        /// 编辑票据凭证
        /// </summary>
        /// <param name="model">票据凭证实体</param>
        /// <returns>JSON</returns>
        [HttpPost]
        [SysLogFilter("编辑票据凭证")]
        public ActionResult BillUpdate(ICBCRMQueryFactory factory, Bill model, MemberShip curr, long id)
        {
            //无法验证用户只能本人修改
            bool hasUserAuth = curr.HasAuthorize((long)DataAuthority.User, 0, AuthCheckBehavior.Return);
            // Only the DataAuthority.User right is checked, in the same way as in BillAdd, before
            // the bound bill is updated.
            if (hasUserAuth)
            {
                model.Update();
            }
            else
            {
                return ToJson(false, NOAUTHMESSAGE, "", null, null);
            }
            // Reached only after Update ran, because an unauthorised request has already returned
            // above.
            return ToJson(true, "修改成功", "", null, null);
        }

        /// <summary>
        /// 删除票据凭证
        /// </summary>
        /// <param name="id">票据凭证ID</param>
        /// <returns>JSON</returns>
        [IgnoreValidateFilter]
        [HttpPost]
        [SysLogFilter("删除票据凭证")]
        public ActionResult BillDel(Bill model, MemberShip curr, long id)
        {
            //无法验证用户只能本人删除
            bool hasUserAuth = curr.HasAuthorize((long)DataAuthority.User, 0, AuthCheckBehavior.Return);
            // The pattern matches BillUpdate: without the right the request returns early with
            // NOAUTHMESSAGE, and Delete is skipped.
            if (hasUserAuth)
            {
                model.Delete();
            }
            else
            {
                return ToJson(false, NOAUTHMESSAGE, "", null, null);
            }
            return ToJson(true, "删除成功", "", null, null);
        }

        /// <summary>
        /// 查看票据凭证详情
        /// </summary>
        /// <param name="id">票据凭证ID</param>
        /// <returns>JSON</returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [SysLogFilter("查看票据凭证详情")]
        public ActionResult BillDetail(ICBCRMQueryFactory factory, Bill model, long id)
        {

            // A null model skips the line-item load and still returns success, with null as the
            // data.
            if (model != null)
            {
                // Line items are loaded by the id argument, not by the model, and AddRange appends
                // them, so any entries already in BillProjectList are kept.
                model.BillProjectList.AddRange(factory.Create<BillProject>().Where(m => m.BillId == id).ToList());
            }

            return ToJson(true, null, "", model, null);
        }

        /// <summary>
        /// 获取票据类型及产品小类
        /// </summary>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult GetBillDict(ICBCRMQueryFactory factory)
        {
            // Both dictionary queries keep only enabled entries of one dictionary class and sort
            // them by Sort, so the client lists come back in configured order.
            var type =
                factory.Create<DictionaryData>().Where(m => m.DictionaryId == DictionaryClass.BillType && m.Enable == true).OrderBy(m => m.Sort).ToList();
            var catagory =
                 factory.Create<DictionaryData>().Where(m => m.DictionaryId == DictionaryClass.ProjectCatalog && m.Enable == true).OrderBy(m => m.Sort).ToList();
            // The client receives the two lists under the keys type and catagory.
            return ToJson(true, null, "", new { type, catagory }, null);
        }

        /// <summary>
        /// 获取票据产品
        /// </summary>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult BillProduct(ICBCRMQueryFactory factory, long id)
        {
            // Unlike GetBillDict, the product dictionary below is not filtered on Enable, so
            // disabled entries are included too.
            var projects = factory.Create<BillProject>().Where(m => m.BillId == id).ToList();

            //==============公司产品字典表==================== 
            var dicts = factory.Create<DictionaryData>().Where(m => m.DictionaryId == DictionaryClass.BillProduct).ToList();

            // The product dictionary travels beside the bill's projects under the key Extended.
            return ToJson(true, null, "", new { projects, Extended = dicts });
        }
        #endregion

        #region 财务复核

        /// <summary>
        /// 查看应付列表
        /// </summary>
        /// <returns>应付列表</returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [SysLogFilter("查看应付列表")]
        public ActionResult ARAPPay(ICBCRMQueryFactory factory, MemberShip curr,
            string datespan, DateTime? begindate, DateTime? enddate, long? id, int? type,
            int? settleStatus, string appointUser, string employees, string key, long? contractId, int pageIndex = 1, int pageSize = 20)
        {

            // Payables pass DataAuthority.Finaudit to ARAP, and pageIndex and pageSize default to
            // 1 and 20 when the request omits them.
            return ARAP(factory, curr,
                datespan, begindate, enddate, id, type,
                settleStatus, appointUser, employees, key, contractId, (long)DataAuthority.Finaudit, pageIndex, pageSize);
        }

        /// <summary>
        /// 查看应收列表
        /// </summary>
        /// <returns>应收列表</returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [SysLogFilter("查看应收列表")]
        public ActionResult ARAPCollect(ICBCRMQueryFactory factory, MemberShip curr,
            string datespan, DateTime? begindate, DateTime? enddate, long? id, int? type,
            int? settleStatus, string appointUser, string employees, string key, long? contractId, int pageIndex = 1, int pageSize = 20)
        {

            // Receivables differ from ARAPPay only in passing DataAuthority.Finauditref, and every
            // filter goes to ARAP unchanged.
            return ARAP(factory, curr,
               datespan, begindate, enddate, id, type,
               settleStatus, appointUser, employees, key, contractId, (long)DataAuthority.Finauditref, pageIndex, pageSize);
        }
        #endregion



    }
}
