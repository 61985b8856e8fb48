/*
 * Adds sales opportunities through an HTTP POST action and keeps contract totals on linked
 * marketing activities and campaigns up to date. The action checks a permission and then saves the
 * opportunity. It may move the linked customer to another stage, refreshes sales counts and links
 * a source record. Last, it saves and submits a message flow entry, and nothing is written when
 * the permission check fails. The private helper recounts contracts that are not in the recycle
 * bin for each activity and campaign from the database, so pending changes must be submitted
 * before it reads, which its isSubmit flag does.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.IO;
using MELVABEX.Utils;
using System.Data;
using Brivenex.QDF.LinqToHqlProvider;
using Brivenex.QDF.IDAL;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using Common.Logging;
using System.Linq.Expressions;

namespace MELVABEX.Controllers
{
    public partial class MarketController : BaseController
    {
        #region 工具方法
        /// <summary>
        /// 更新销售计划合同数量和合同总金额统计
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="contract"></param>
        /// <param name="isSubmit"></param>
        private void updateContractCount(ICBCRMQueryFactory factory, Contract contract, bool isSubmit = true)
        {
            long? campaignId = contract.MarketingCampaign;
            long? activityId = contract.MarketActivity;
            decimal? completeAmount;

            // Submitting first lets the queries below see the contract just added or changed; with
            // isSubmit false the caller must already have submitted and must also submit
            // afterwards.
            if (isSubmit)
            {
                factory.Repository.SubmitChange();
            }

            //如果关联活动，修改活动中的合同
            if (activityId != null)
            {
                MarketActivity curr = factory.Create<MarketActivity>(false).Where(item => item.Id == activityId).FirstOrDefault();
                if (curr != null)
                {
                    // The count includes contracts whose Amount is null, while the sum below skips
                    // them; for example, contracts of 100, null and 50 give a count of 3 and an
                    // amount of 150.
                    int elitecontractCount = (from item in factory.Create<Contract>()
                                              where item.MarketActivity == activityId && item.InRecycleBin == false
                                              select item).Count();
                    var elitecontracts = from item in factory.Create<Contract>()
                                         where item.MarketActivity == activityId && item.InRecycleBin == false
                                         select item.Amount;
                    // Summing nullable decimals ignores nulls and yields 0 when no contract
                    // matches, so an activity with no contracts ends with count 0 and amount 0.
                    completeAmount = elitecontracts.ToList().Sum();

                    curr.ContractCount = elitecontractCount;
                    curr.ContractAmount = completeAmount != null ? completeAmount.Value : 0;
                    factory.Repository.Update(curr, "", null);
                }
            }

            if (campaignId != null)
            {
                MarketingCampaign curr = factory.Create<MarketingCampaign>(false).Where(item => item.Id == campaignId).FirstOrDefault();
                if (curr != null)
                {
                    var elitecontracts = from item in factory.Create<Contract>()
                                         where item.MarketingCampaign == campaignId && item.InRecycleBin == false
                                         select item.Amount;
                    completeAmount = elitecontracts.ToList().Sum();
                    // The campaign keeps only the summed amount, not a contract count.
                    curr.ActualSales = new decimal?(completeAmount.HasValue ? completeAmount.Value : 0M);
                    factory.Repository.Update(curr, "", null);
                }
            }

            // Persists the activity and campaign updates together in one submit.
            if (isSubmit)
            {
                factory.Repository.SubmitChange();
            }
        }
        #endregion

        #region 市场、销售 机会的增删改查及同步CRM

        /// <summary>
        /// 新增营销机会
        /// </summary>
        /// <returns></returns>
        [SysLogFilter("新增销售机会")]
        [HttpPost]
        [ValidateInput(false)]
        public ActionResult SalesOpportunitiesAdd(ICBCRMQueryFactory factory, SalesOpportunities model, MemberShip curr)
        {
            MessageFlow mesFlow;
            // If this check fails the whole body is skipped, nothing is saved, and the JSON result
            // reports failure.
            bool isAuth = curr.HasAuthorize(2020402, 0, AuthCheckBehavior.Return);

            if (isAuth)
            {
                model.UpdateTime = null;
                factory.Repository.Save(model, null, "");
                // For this state, the linked customer gets stage 10053 and is submitted at once,
                // but only if that customer is not in the recycle bin.
                if (model.State == 10301)
                {
                    var customerStage = (from e in factory.Create<Customer>()
                                         where e.InRecycleBin == false && e.Id == model.Customer
                                         select e).FirstOrDefault();
                    if (customerStage != null)
                    {
                        customerStage.StageId = 10053;
                        factory.Repository.Update(customerStage, "", null);
                        factory.Repository.SubmitChange();
                    }
                }

                updateSalesCount(factory, model.MarketActivity, true);

                if (model.CustomerSource == 10056)
                {
                    // Links the record named by FromId to this opportunity's Id, and runs after
                    // the save above.
                    Calls.UpdateTransformId((ITranRepository)factory.Repository, model.FromId, model.Id);
                }

                Customer customerCreate = null;
                // This lookup uses Query with no recycle-bin filter; customerCreate stays null
                // when Customer is zero or negative, or when no row matches.
                if (model.Customer > 0)
                {
                    customerCreate = (from e in factory.Query<Customer>() where e.Id == model.Customer select e).FirstOrDefault();
                }
                mesFlow = (MessageFlow)MELVABEX.Models.MessageDistribute.SendMsg(curr.Current, customerCreate, model, ResouceManager.R34e4);
                factory.Repository.Save(mesFlow, null, "");
                factory.Repository.SubmitChange();
            }

            // The first message is used on success and the second on denial; the third is passed
            // in both cases.
            return ToJson(isAuth, isAuth ? ResouceManager.Rede0 : ResouceManager.R4270, ResouceManager.R3b40);
        }
        #endregion
    }
}
