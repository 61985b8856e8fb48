/*
 * Keeps marketing records in step with the clues and contracts linked to them. Each public method
 * takes a query factory and an id, reads the related rows, derives counts, sums or rates, and
 * writes them back through the factory's repository. Every return carries Result true, and a
 * Message is added only on branches that change campaign figures, so Result alone does not show
 * whether anything was saved. The methods share no state and need no particular call order.
 */
using System;
using System.Linq;
using System.Web;
using System.Linq.Expressions;
using System.Web.Mvc;
using Spring.Data.NHibernate.Support;
using Brivenex.QDF.LinqToHqlProvider;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using NHibernate.Criterion;
using Brivenex.QDF.IDAL;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO.Compression;
using NPOI.HSSF.UserModel;
using NPOI.SS.Util;
using System.Data;
using Ionic.Zip;

namespace MELVABEX.Controllers
{
    public partial class MarketController : BaseController
    {
        #region HasCooperated
        public SysActionResult HasCooperated(ICBCRMQueryFactory factory, long CustomerId, string Role)
        {
            // The callback sets RelevancePerson to 1 when the record it gets has no data, and
            // otherwise adds one to the current value, treating null as 0; the customer id is
            // passed again as a string.
            MarketingCampaign.HasCooperated(factory.NRepository, CustomerId, Role, m => {if(!m.HasData){m.RelevancePerson = 1;}else{m.RelevancePerson = (m.RelevancePerson ?? 0) + 1;} }, CustomerId.ToString());
            return new SysActionResult { Result = true };
        }
        #endregion

        #region UpdateFinishedByCluesIf

        public SysActionResult UpdateFinishedByCluesIf(ICBCRMQueryFactory factory, long marketingCampaignId)
        {
            if (marketingCampaignId > 0)
            {
                var campaignId = marketingCampaignId;
                var marketingCampaign = factory.Query<MarketingCampaign>().Where(m => m.Id == campaignId).FirstOrDefault() ?? new MarketingCampaign();

                // Clues belong to the campaign when RelationSource is 2 and RelationSourceObject
                // holds the campaign id; with none found, nothing changes.
                var clues = factory.Query<Clues>().Where(c => c.RelationSource == 2 && c.RelationSourceObject == campaignId).ToList();
                if (clues.Count > 0)
                {
                    // Clues at Progress 3, 4 or 5 are counted as effective.
                    var eff = clues.Where(c => c.Progress == 3 || c.Progress == 4 || c.Progress == 5).Count();

                    // The effective share is a percentage of the campaign's ClueQuantity, rounded
                    // to two places; for example 4 effective of 10 gives 40.00 and passes the 30
                    // threshold, while 3 of 11 gives 27.27 and leaves the campaign as it is.
                    if (Math.Round((eff * 100.0 / (marketingCampaign.ClueQuantity ?? 0)), 2) >= 30)
                    {
                        // The prior State is kept in LastStatus before State becomes 2, so the
                        // earlier value is not lost.
                        marketingCampaign.LastStatus = marketingCampaign.State;
                        marketingCampaign.State = 2;
                        marketingCampaign.Update();
                        return new SysActionResult { Result = true, Message = "具有业务意向客户数：" + eff };
                    }
                }
            }

            return new SysActionResult { Result = true };
        }

        #endregion

        #region PostContract
        /// <summary>
        /// 更新合同
        /// </summary>
        public SysActionResult PostContract(ICBCRMQueryFactory factory, long marketActivityId)
        {
            // An id of 0 returns at once; a negative id skips the work and reaches the final
            // return.
            if (marketActivityId == 0)
            {
                return new SysActionResult { Result = true };
            }
            if (marketActivityId > 0)
            {
                var activityId = marketActivityId;
                // Only contracts linked to this activity, with IsMyContractPosted true and outside
                // the recycle bin, are counted.
                var CL = factory.Query<Contract>().Where(c => c.MarketActivity == activityId && c.IsMyContractPosted==true && c.InRecycleBin == false).ToList();

                if (CL.Count > 0)
                {
                    int contractCount = CL.Count();
                    decimal contractSum = 0;
                    CL.ForEach(c =>
                    {
                        var contractId = c.Id;
                        // Each contract issues its own detail query, and only audit-passed details
                        // outside the recycle bin add their Money, with a null total counted as 0;
                        // for example, one contract with details of 100 and 50 and another with 30
                        // give a count of 2 and a sum of 180.
                        contractSum += (factory.Query<ContractDetails>().Where(d => d.Contract.Id == contractId && d.MoneyStatisticsType == MoneyStatisticsType.AuditPassed && d.InRecycleBin == false).ToList().Sum(s => s.Money) ?? 0);

                    });
                    // Both totals are written to the activity.
                    var activity = factory.NRepository.FindById(typeof(MarketActivity), activityId) as MarketActivity;
                    // If the activity is not found, the computed totals are dropped.
                    if (activity != null)
                    {
                        activity.ContractCount = contractCount;
                        activity.ContractAmount = contractSum;
                        factory.NRepository.Update(activity);
                    }
                    
                }
                return new SysActionResult { Result = true };
            }
            return new SysActionResult { Result = true };
        }
        #endregion

        #region PostMarketingCampaign
        /// <summary>
        /// 更新营销活动
        /// </summary>
        public SysActionResult PostMarketingCampaign(ICBCRMQueryFactory factory, long clueId)
        {
            // The clue must match the id and have a positive CustomerId; otherwise a new empty
            // Clues is used and its HasData check leads straight to the plain result.
            var CL = factory.Query<Clues>().Where(m => m.Id == clueId && m.CustomerId > 0).FirstOrDefault() ?? new Clues();

            if (CL.HasData)
            {
                if (CL.RelationSource == ClueRelationSource.RelationSource_MarketingCampaign && CL.RelationSourceObject > 0)
                {
                    //[经销商] 之前与该客户合作过
                    var isUpdateRelevanceCustomers = false;
                    var campaignId = CL.RelationSourceObject;
                    var marketingCampaign = factory.Query<MarketingCampaign>().Where(m => m.Id == campaignId).FirstOrDefault() ?? new MarketingCampaign();

                    if (marketingCampaign.HasData)
                    {
                        if (CL.Channel > 0)
                        {
                            // RelevanceCustomers holds channel ids separated by semicolons; a null
                            // or empty string counts as no list, so the first channel is written
                            // alone.
                            var channelList = string.IsNullOrEmpty(marketingCampaign.RelevanceCustomers) ? null : marketingCampaign.RelevanceCustomers.Split(';');

                            if (channelList == null)
                            {
                                marketingCampaign.RelevanceCustomers = CL.Channel.ToString();
                                marketingCampaign.RelevanceCustomer = (marketingCampaign.RelevanceCustomer ?? 0) + 1;

                                isUpdateRelevanceCustomers = true;
                            }
                            else
                            {
                                // Matching compares whole pieces as strings, so channel 7 does not
                                // match an entry of 17.
                                var targetChannel = channelList.Where(delegate(String s)
                                {
                                    if (s == CL.Channel.ToString())
                                    {
                                        return true;
                                    }
                                    return false;

                                }).ToList();

                                if (targetChannel.Count == 0)
                                {
                                    // A new channel is appended, so "5;9" with channel 7 becomes
                                    // "5;9;7", and the RelevanceCustomer count rises by one
                                    // alongside it.
                                    marketingCampaign.RelevanceCustomers = marketingCampaign.RelevanceCustomers + ";" + CL.Channel.ToString();
                                    marketingCampaign.RelevanceCustomer = (marketingCampaign.RelevanceCustomer ?? 0) + 1;

                                    isUpdateRelevanceCustomers = true;
                                }
                            }
                        }
                    }

                    var clueKey = CL.Id;
                    // Contracts are found by this clue's id, excluding the recycle bin; with none,
                    // this method saves nothing.
                    var CUL = factory.Query<Contract>().Where(c => c.Clue == clueKey && c.InRecycleBin == false).ToList();
                    
                    //[销售机会转化率] 营销活动里有几个销售机会所得的客户签订了合同,转化率
                    if (CUL.Count > 0)
                    {
                        
                        decimal contractSum = 0;
                        CUL.ForEach(c =>
                        {
                            // Contract Amount values are summed with null counted as 0, then added
                            // onto the campaign's running RelevanceMoney.
                            contractSum += (c.Amount ?? 0);
                        });

                        marketingCampaign.RelevanceMoney = (marketingCampaign.RelevanceMoney ?? 0) + contractSum;
                        // ConversionRate is RelevanceCustomer divided by ClueQuantity, rounded to
                        // four places; for example 3 of 40 gives 0.075.
                        marketingCampaign.ConversionRate = Math.Round(((marketingCampaign.RelevanceCustomer ?? 0) * 1.0 / (marketingCampaign.ClueQuantity ?? 0)), 4); 

                        // The campaign is only updated when a new channel was linked; otherwise
                        // the amount and rate changes above are not saved.
                        if (isUpdateRelevanceCustomers)
                        {
                            factory.NRepository.Update(marketingCampaign);
                        }

                        // This message is returned whenever contracts exist, whether or not the
                        // campaign was saved.
                        return new SysActionResult { Result = true, Message = "营销活动关联销售机会数量，增加渠道资源数以及转化率" };
                    }
                    
                }
            }

            return new SysActionResult { Result = true };
        }
        #endregion
    }
}
