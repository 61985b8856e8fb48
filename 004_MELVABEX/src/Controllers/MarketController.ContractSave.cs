/*
 * Handles contract orders: it looks one up by its number, adds a new one and edits an existing
 * one, and answers each request as JSON through ToJson. Add and Update first check a permission
 * code on curr and reject a contract number already held by another contract outside the recycle
 * bin. They then persist the model, attach detail, payment-plan and receivable/payable lists, and
 * run follow-up updates ending in updateContractCount. Add also credits the current user's sales
 * target for this month, links a call record and writes a MessageFlow entry, while Update deletes
 * the customer's InternationalWaters record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using NHibernate.Transform;
using Linq = System.Linq;
using System.Linq.Expressions;
using Brivenex.QDF.Core;
using Brivenex.QDF.IDAL;
using System.Security.Principal;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 市场经营类 contack manager
    /// </summary>
    public partial class MarketController : BaseController
    {

        #region ---合同订单---

        /// <summary>
        /// 详情（根据合同订单编号：只用于convertaction传的字符串参数找到合同订单）
        /// </summary>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [SysLogFilter("查看合同订单详情")]
        public ActionResult ContractGetByNum(ICBCRMQueryFactory factory, MELVABEX.Utils.MemberShip curr, long contractNum)
        {
            List<Contract> m = null;//return value
            // ContractNum is compared as a string, so the long is converted before the query, e.g.
            // 2021001 matches only the text "2021001".
            var data = new { num = contractNum.ToString() };

            // The data-authorization metadata passed to Create scopes which contracts the query
            // can see, and recycled contracts are excluded; the result may be an empty list.
            m = factory.Create<Contract>(true, new DataAuthAdapterMetaData(2020600L, "CONTRACT_AUTH_ALIAS", "")).Where(q => q.InRecycleBin == false && q.ContractNum == data.num).ToList();
            // The reply is reported as a success even when no contract matched.
            return ToJson(true, "", "", m, (r) => { ; });
        }

        /// <summary>
        /// req:{model:合同订单,CList:合同订单明细,PList:付款计划,curr:,aList:新增的应收应付款,aDelList:...）
        /// 添加合同订单
        /// </summary>
        [SysLogFilter("新增合同订单")]
        [HttpPost]
        [ValidateInput(false)]
        public ActionResult ContractAdd(ICBCRMQueryFactory factory, Contract model, MELVABEX.Utils.MemberShip curr
            , List<ContractDetails> CList, List<PlanOfPay> PList, long? callid, List<ARAP> aList, List<long> aDelList)
        {
            bool result = false;

            // When this check fails, the whole save is skipped and the reply reports no
            // permission.
            result = curr.HasAuthorize(2020602L, 0L, AuthCheckBehavior.Return);
            if (result)
            {
                //预防重复提交
                var sn = model.ContractNum;
                // An empty or null number skips the duplicate check, so contracts without a number
                // are never rejected as duplicates.
                if (!string.IsNullOrEmpty(sn))
                {
                    // Only contracts outside the recycle bin count, so the number of a recycled
                    // contract can be used again.
                    if (factory.Query<Contract>().Count(t => t.ContractNum == sn && t.InRecycleBin == false) > 0)
                    {
                        return ToJson(false, "合同订单编号重复！", "", null, null);
                    }
                }

                // The lists are attached after Save and before RelevanceAdd.
                model.Save();
                model.ContractDetailsList = CList;
                // A null PList adds nothing, and existing payment-plan entries are kept rather
                // than replaced; CList, by contrast, is assigned as given and may be null.
                model.PlanOfPayList.AddRange(PList ?? new List<PlanOfPay>());
                model.ArapList = aList;
                model.ArapDelList = aDelList;
                if (model.ArapList != null && model.ArapList.Count > 0)
                {
                    // Each new ARAP entry is parsed only when the list is present and non-empty.
                    model.ArapList.ForEach(r => { r.ParseValue(); });
                }
                model.RelevanceAdd();//相关记录-添加

                #region  解析客户签单日期

                model.CustomerSignDateUpdate();

                #endregion

                #region 销售目标实际签订合同量+ 预计签订合同量-

                // For any day of a month, this yields midnight on day 1 of that month, which is
                // how the sales target's CompleteDate is matched.
                var d = DateTime.Parse(DateTime.Now.ToString("yyyy-MM") + "-1");
                var currId = curr.Current.Id;
                // Only the current user's target for this month is updated; without one, this step
                // is skipped.
                var SaleT = factory.Create<SaleTarget>().Where(t => t.CompleteDate == d && t.Employee == currId).FirstOrDefault();
                if (SaleT != null)
                {
                    //销售目标实际签订合同量+1
                    SaleT.SignContractUpdate(factory.Repository);
                    //销售目标实际签订合同额
                    if (model.Amount != null)
                    {
                        // The signed amount is added only when Amount has a value.
                        SaleT.SignAContractMoneyUpdate(factory.Repository, (decimal)model.Amount);
                    }
                }

                #endregion
                #region 期望合同额+

                model.DocumentarryOfferIsSignUpdate();

                #endregion


                updateContractCount(factory, model, true);


                #region 通话记录更新

                MELVABEX.Models.Entity.Calls.UpdateTransformId(factory.Repository, callid, model.Id);

                #endregion

                // 签单跟踪(添加合同订单)
                Customer customer = null;
                // The customer is reloaded only when the model carries one with a positive Id.
                if (model.Customer != null && model.Customer.Id > 0)
                    customer = factory.Query<Customer>().Where(t => t.Id == model.Customer.Id).FirstOrDefault();

                // The log entry attaches to the customer when one was found, and otherwise to the
                // contract itself.
                var mf = MessageFlow.CreateModel(curr.Current, (Basic<long>)customer ?? model, "添加合同订单");
                factory.Repository.Save(mf); factory.Repository.SubmitChange();
            }


            return ToJson(result, result ? "保存成功." : "你无权限保存", "", null, null);
        }

        /// <summary>
        /// req:{model:合同订单,CList:合同订单明细，CDelList:...，PList:付款计划，id:，curr:，aList:新增的应收应付款，aDelList:...)
        /// res:保存、编辑合同订单
        /// </summary>
        [ValidateInput(false)]
        [SysLogFilter("编辑合同订单")]
        [HttpPost]
        public ActionResult ContractUpdate(ICBCRMQueryFactory factory, Contract model, MELVABEX.Utils.MemberShip curr, long id
            , List<ContractDetails> CList, List<ContractDetails> CDelList, List<PlanOfPay> PList, List<ARAP> aList, List<long> aDelList)
        {
            bool result = false;

            // Editing uses its own permission code, separate from the one for adding.
            result = curr.HasAuthorize(2020603L, 0L, AuthCheckBehavior.Return);
            if (result)
            {
                #region 预防重复提交

                var sn = model.ContractNum;
                var ownId = id; // a local of the query's own scope: the LINQ provider reads no captured parameter of an outer scope
                if (!string.IsNullOrEmpty(sn))
                {
                    // Excluding the contract's own Id lets an edit keep its current number without
                    // being flagged as a duplicate.
                    if (factory.Query<Contract>().Count(t => t.ContractNum == sn && t.Id != ownId && t.InRecycleBin == false) > 0)
                    {
                        return ToJson(false, "合同订单编号重复！", "", null, null);
                    }
                }

                #endregion

                model.Update();
                model.ContractDetailsList = CList;
                model.PlanOfPayList.AddRange(PList ?? new List<PlanOfPay>());
                // Deleted detail rows are passed only on edit.
                model.ContractDetailsDelList = CDelList;
                model.ArapList = aList;

                model.ArapDelList = aDelList;
                // Old related records are removed before new ones are added.
                model.RelevanceDel();//相关记录-编辑
                model.RelevanceAdd();//相关记录-添加

                #region 解析客户签单日期

                // Editing uses CustomerSignUpdateBySql, while adding uses CustomerSignDateUpdate.
                model.CustomerSignUpdateBySql();

                #endregion
                #region 有意向但未签合同客户更新

                var cid = model.Customer == null ? (long?)null : model.Customer.Id;
                // This runs only when the contract has a customer with a positive Id.
                if (cid > 0 && cid != null)
                {
                    // The first matching record for the customer is deleted and committed at once,
                    // before the remaining updates.
                    var X = factory.Create<InternationalWaters>().Where(m => m.Customer.Id == cid).FirstOrDefault();
                    if (X != null)
                    {
                        factory.Repository.Delete(X); factory.Repository.SubmitChange();
                    }
                }
                #endregion
                #region 期望合同额-

                model.DocumentarryOfferIsSignUpdate();

                #endregion

                updateContractCount(factory, model, true);
            }


            return ToJson(result, result ? "编辑成功." : "你无权限编辑", "", null, null);
        }

        #endregion

    }
}
