/*
 * Serves JSON for the market workbench. Two actions return an empty success result, one gathers
 * recent campaigns, activities and probe feedback, optionally narrowed to one campaign, and one
 * fetches a single campaign. Every query goes through the factory passed in, skips recycle-bin
 * rows, and is sent back through ToJson.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.IDAL;
using NHibernate.Hql.Util;
using NHibernate.Mapping;
using System.Data;
using NHibernate;
using Spring.Context;
using Spring.Context.Support;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 市场控制器
    /// </summary>
    public partial class MarketController : BaseController
    {
        /// <summary>
        /// 市场首页
        /// </summary>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [SysLogFilter("查看市场工作台")]
        public ActionResult Index()
        {
            // Returns only an empty success payload; the SysLogFilter attribute records the visit.
            return ToJson(true, "", "");
        }

        /// <summary>
        /// 销售管理首页
        /// </summary>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [SysLogFilter("查看销售管理")]
        public ActionResult Sales()
        {
            return ToJson(true, "", "");
        }


        /// <summary>
        /// 首页个人数据
        /// </summary>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult BelongToData(ICBCRMQueryFactory factory, int top, long? campaignId)
        {
            //需要返回的数据
            List<MarketingCampaign> list1;
            List<MarketActivity> list2;
            List<MarketProbeFeedback> list3;
            //统计
            list1 = factory.Create<MarketingCampaign>().Where(q => q.InRecycleBin == false).OrderByDescending(q => q.Id).Take(top).ToList();
            list2 = factory.Create<MarketActivity>().Where(q => q.InRecycleBin == false).ToList();
            list3 = factory.Create<MarketProbeFeedback>().Where(q => q.InRecycleBin == false).ToList();

            // A null campaignId already fails the first comparison, so null, zero or negative
            // values mean no filtering.
            if (campaignId > 0 && campaignId != null)
            {
                //过滤活动编号
                list2 = list2.Where(q => q.MarketingCampaignId == campaignId).ToList();
                list3 = list3.Where(q => q.MarketingCampaignId == campaignId).ToList();
            }
            
            // Example: top=5 with campaignId=7 keeps the five highest Ids among campaign 7's
            // activities.
            list2 = list2.OrderByDescending(q => q.Id).Take(top).ToList();
            list3 = list3.OrderByDescending(q => q.Id).Take(top).ToList();
            var rtn = new
            {
                campaign = list1,
                activity = list2,
                feedback = list3
            };
            return ToJson(true, "", "", rtn, o =>
            {
                // Resolves the State, Type and Level properties through OnParseDict while the
                // result is serialized.
                o.OnParseProp += OnParseDict(factory, "State,Type,Level");
            });
        }

        /// <summary>
        /// 首页营销活动目录
        /// </summary>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult GetCampaignById(ICBCRMQueryFactory factory, long? campaignId)
        {
            // With no match, including a recycled campaign, rtn is null yet the response still
            // reports success.
            var rtn = factory.Create<MarketingCampaign>().Where(q => q.InRecycleBin == false && q.Id == campaignId).FirstOrDefault();
            return ToJson(true, "", "", rtn);
        }
    }
}
