/*
 * Builds the edit pages and grid data for market records: advertising media, campaigns and their
 * activities, channels, probe projects, clues, evaluations, competitor analysis, gift pages and
 * email templates. Most page actions call SetCommJson, put permission flags in ViewBag, and attach
 * handlers to a SysActionResult or to this controller's PackAjaxJson. Those handlers add or
 * rewrite JSON fields while ToJson serializes the entity, so they are registered before ToJson
 * runs, and the resulting JSON becomes the view model. Grid actions read page and rows from the
 * request into a Pager, run a query, serialize each row through the handlers, and return
 * Request.ToGridData with pager.TotalCount as JSON allowed over GET.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Spring.Context;
using Spring.Context.Support;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using MELVABEX.Models;
using NHibernate.SqlCommand;

namespace MELVABEX.Controllers
{
    public partial class MarketController : BaseController
    {
        #region 广告媒体维护
        /// <summary>
        /// Save and delete rights are each checked against the requested id with their own
        /// permission code. The first row of QueryMarketAddOrEdit, or null when there is none, is
        /// serialized through ret.
        /// </summary>
        public ActionResult MarketAddOrEdit(long id = 0)
        {
            SetCommJson();
            ViewBag.IsCanSave = CurrMbr.HasAuthorize(20406L, id);
            ViewBag.IsCanDel = CurrMbr.HasAuthorize(20407L, id);
            var ret = new SysActionResult();
            // The id property is marked Handled and its Val is set to the action's id argument, so
            // the JSON carries the requested id rather than the entity's own value; for id 0 the
            // page gets 0.
            ret.OnParseProp += (x, y) =>
            {
                if (y.PropName == ParseEventArgs.id)
                {
                    y.Handled = true;
                    y.Val = id;
                }
            };
            var result = B.U.QueryMarketAddOrEdit(id).List().Cast<Market>().FirstOrDefault().ToJson(ret);
            return View(result);
        }
        #endregion
        #region 市场活动
        #region 市场活动编辑页面
        /// <summary>
        /// The save right is checked with 0L rather than the id, while delete is checked against
        /// the id. Two handlers shape the JSON: OnParseEntity adds isSaveAs, and OnParseProp
        /// rewrites id, year, sponsor, category and campaignType.
        /// </summary>
        public ActionResult MarketActivityAddOrEdit(long id = 0)
        {
            SetCommJson();
            ViewBag.IsCanSave = CurrMbr.HasAuthorize(2020102L, 0L);
            ViewBag.IsCanDel = CurrMbr.HasAuthorize(2020103L, id);
            var ret = new SysActionResult();
            ret.OnParseEntity += (x, y) =>
            {
                if (y.PropName == ParseEventArgs.Entity)
                {
                    var m = y.Entity as MarketingCampaign;
                    // For a loaded campaign, isSaveAs is checked against its Id; the isNew branch
                    // below calls HasAuthorize with the code alone, since no record exists yet.
                    y.JObject.Add(ParseEventArgs.isSaveAs,CurrMbr.HasAuthorize(2020104L, m.Id));
                }
                if (y.PropName == ParseEventArgs.isNew)
                {
                    y.JObject.Add(ParseEventArgs.isSaveAs, CurrMbr.HasAuthorize(2020104L));
                }
            };
            ret.OnParseProp += (x, y) =>
            {
                // Any id branch writes isNew false. It then adds creator and last-modifier names
                // and ids from the cached campaign; when the cache has no campaign for this id,
                // the id key is removed instead.
                if (y.PropName == ParseEventArgs.id)
                {
                    y.Handled = true;
                    y.Val = id;
                    y.JObject.Add(ParseEventArgs.isNew, false);
                    var activity = SysCacheService.拿到One<MarketingCampaign>(id);
                    if((object)activity != null)
                    {
                        y.JObject.Add(ParseEventArgs.addBy, activity.AddBy.FullName);
                        y.JObject.Add(ParseEventArgs.addEmpId, activity.AddBy.Id);
                        y.JObject.Add(ParseEventArgs.lastSaveBy, activity.ModifyBy.FullName);
                        y.JObject.Add(ParseEventArgs.lastSaveEmpId, activity.ModifyBy.Id);
                        var feedback = SysCacheService.拿到All<MarketProbeFeedback>().Where(w => w.MarketingCampaign == id).ToList();
                        // Any probe feedback that points at this campaign adds isEdit false; when
                        // there is none, the key is simply absent from the JSON.
                        if(feedback.Count > 0)
                            y.JObject.Add(ParseEventArgs.isEdit, false);
                        // The sponsor's full name is added only when the Sponsor value resolves to
                        // a cached user.
                        var sponsorModel = SysCacheService.拿到One<User>(activity.Sponsor);
                        if ((object)sponsorModel != null)
                        { y.JObject.Add(ParseEventArgs.sponsor, sponsorModel.FullName); }
                    }
                    else
                        y.JObject.Remove(ParseEventArgs.id);

                }
                // The stored year is ignored; the field always carries the current calendar year
                // of the request.
                if (y.PropName == ParseEventArgs.year)
                {
                    y.JObject.Add(ParseEventArgs.year, DateTime.Now.Year);
                    y.Handled = true;
                }
                // The sponsor string is matched to a cached user by FullName, and the first match
                // wins when names repeat. On a match both sponsor and sponsorid are written; with
                // no match only the raw string is written and sponsorid is missing.
                if(y.PropName == ParseEventArgs.sponsor)
                {
                    var m = y.Val as string;
                    var user = SysCacheService.拿到All<User>().Where(w=>w.FullName==m).FirstOrDefault();
                    if (user != null)
                    {
                        y.JObject.Add(ParseEventArgs.sponsor, user.FullName);
                        y.JObject.Add(ParseEventArgs.sponsorid, user.Id);
                    }
                    else
                    {
                        y.JObject.Add(ParseEventArgs.sponsor, m);
                    }
                    y.Handled = true;
                }
                // Here Val is treated as the campaign itself. Its Category is written, and
                // categoryName comes from the dictionary entries whose dictionary Vcode is "FTDLX"
                // and whose Id equals that Category. All DictionaryData rows are listed first and
                // then filtered in memory.
                if (y.PropName == "category")
                {
                    y.JObject.Add(ParseEventArgs.category, ((MarketingCampaign)y.Val).Category);
                    var dicts = models.R.D.CreateFilter<DictionaryData>().List<DictionaryData>().Where(w => w.Dictionary != null && w.Dictionary.Vcode == "FTDLX").ToList();
                    foreach (var d in dicts)
                    {
                        if (((MarketingCampaign)y.Val).Category == d.Id)
                        {
                            y.JObject.Add("categoryName", d.Data);
                        }
                    }
                    y.Handled = true;
                }
                // The campaign type is reduced to its Id in the JSON.
                if (y.PropName == ParseEventArgs.campaignType)
                {
                    var campaignType = (MarketCampaignType)y.Val;
                    y.JObject.Add(ParseEventArgs.campaignType, campaignType.Id);
                    y.Handled = true;
                }
            };
            
            // The first row of the query, or null, is serialized through both handlers.
            var result = B.U.QueryMarketActivityAddOrEdit(id).List().Cast<MarketingCampaign>().FirstOrDefault().ToJson(ret);
            return View(result);
        }
        #endregion
        #region 计划明细-数据集
        /// <summary>
        /// Grid data for one campaign's plan activities. page defaults to 1, rows changes PageSize
        /// only when supplied, and campaignId becomes -1 when the request omits it.
        /// </summary>
        public ActionResult PlanMarketActivityListDataPager()
        {
            var pager = new Brivenex.QDF.QueryProvider.Pager<MarketActivity>(0);
            int currPage = 1;
            if (Request["page"] != null)
                currPage = Convert.ToInt32(Request["page"]);

            if (Request["rows"] != null)
                pager.PageSize = Convert.ToInt32(Request["rows"]);
            pager.PageIndex = currPage;
            long campaignId = Convert.ToInt64(Request["campaignId"]??"-1");
            // q starts empty and is filled only when isAct is "0". It is used only to set
            // TotalCount to the number of activities for the campaign; for any other isAct this
            // action does not set TotalCount.
            IQueryable<MarketActivity> q = new List<MarketActivity>().AsQueryable();
            if (Request["isAct"] == "0")
            {
                q = models.R.D.CreateFilter<MarketActivity>().SetFilter(s => s.MarketingCampaign, campaignId).List<MarketActivity>().AsQueryable();
                if (q.Any())
                    pager.TotalCount = q.Count();
            }
            // The second argument false means descending; ClueDataPager passes true for "asc".
            pager.OrderBy(o => o.Id, false);
            var ret = new SysActionResult();
            // For each activity, companyPosition and customerById carry the activity's Customer
            // value, and the customer's fields come from 拿到One<Customer>. customerEmpId and
            // customerGroupId fall back to -1 when Owner or OwnerGroup is null, while
            // customerGroup becomes null.
            ret.OnParseEntity += (x, y) =>
            {
                if (y.PropName == ParseEventArgs.Entity)
                {
                    y.JObject.Add(ParseEventArgs.id, ((MarketActivity)y.Entity).Id);
                    y.JObject.Add("companyPosition", ((MarketActivity)y.Entity).Customer);
                    var c = models.R.E.拿到One<Customer>(((MarketActivity)y.Entity).Customer);
                    y.JObject.Add("customerId", c.Id);
                    y.JObject.Add(ParseEventArgs.name, c.Name);
                    y.JObject.Add(ParseEventArgs.relevance, c.Relevance);
                    y.JObject.Add("customerEmpId", c.Owner??-1);
                    y.JObject.Add(ParseEventArgs.sponsorslabel, c.ConditionOwnerEmp);
                    y.JObject.Add("customerGroupId", c.OwnerGroup?.Id??-1);
                    y.JObject.Add("customerGroup", c.OwnerGroup?.Name);
                    // Picks the latest feedback for this activity by ModifyDateTime descending.
                    // With none, lastSaveDate, lastSaveByCustomer and isSigned are all left out;
                    // isSigned is true only when Signing equals 1.
                    var lastSave = models.R.E.创建QDF().From(new JQDFMarketActivityFeedback())
                        .Where(w => w.MarketActivity == ((MarketActivity)y.Entity).Id)
                        .OrderBy(o => o.ModifyDateTime,false)
                        .List<MarketProbeFeedback>().FirstOrDefault();
                    if (lastSave != null)
                    {
                        y.JObject.Add(ParseEventArgs.lastSaveDate, lastSave.ModifyDateTime?.ToString("yyyy-MM-dd"));
                        y.JObject.Add("lastSaveByCustomer", lastSave.Customer);
                        y.JObject.Add(ParseEventArgs.isSigned, lastSave.Signing.Equals(1));
                    }
                    y.JObject.Add("customerById", ((MarketActivity)y.Entity).Customer);
                    // Event fields are added only when Event is neither null nor 0, and hasEvent 1
                    // marks those rows. For example, Event 12 adds the title, id and EventWith of
                    // event 12, while Event null adds nothing.
                    if ((((MarketActivity)y.Entity).Event ?? 0) != 0)
                    {
                        var _e = models.R.E.拿到One<MarketingEvent>(((MarketActivity)y.Entity).Event);
                        y.JObject.Add("eventTitle", _e.Title);
                        y.JObject.Add("eventId", _e.Id);
                        y.JObject.Add("eventWithid", _e.EventWith);
                        y.JObject.Add("hasEvent", 1);
                    }
                }
            };
            // The rows come from QueryPlanMarketActivity with the pager and campaignId; the count
            // still comes from the branch above.
            var q2 = this.B.U.QueryPlanMarketActivity(pager, campaignId, null).List<MarketActivity>().Select(a => a.ToJson(ret)).ToArray();
            var json = Request.ToGridData(q2, pager.TotalCount);
            return Json(json, JsonRequestBehavior.AllowGet);
        }
        #endregion
        #region 相干的营销活动
        /// <summary>
        /// Grid of campaigns related to the given campaignId, which defaults to -1. The default
        /// order, Id descending, is applied only when the pager carries no sorts.
        /// </summary>
        public ActionResult RelativeToMarketActivityPager()
        {
            SetCommJson();
            var pager = new Brivenex.QDF.QueryProvider.Pager<MarketingCampaign>(0);
            int currPage = 1;
            if (Request["page"] != null)
                currPage = Convert.ToInt32(Request["page"]);

            if (Request["rows"] != null)
                pager.PageSize = Convert.ToInt32(Request["rows"]);
            pager.PageIndex = currPage;
            long campaignId = Convert.ToInt64(Request["campaignId"] ?? "-1");
            if (pager.Sorts.Count > 0)
            {
            }
            else
            {
                pager.OrderBy(o => o.Id, false);
            }

            var ret = new SysActionResult();
            // Each row gets campaignType from Category, a yyyy-MM-dd start date or null, and
            // sponsorslabel, which is null when the sponsor isn't cached. categoryName is the Name
            // of the MarketCampaignType whose id is the Category.
            ret.OnParseEntity += (x, y) =>
            {
                if (y.PropName == ParseEventArgs.Entity)
                {
                    var m = ((MarketingCampaign)y.Entity);
                    y.JObject.Add(ParseEventArgs.id, ((MarketingCampaign)y.Entity).Id);
                    y.JObject.Add(ParseEventArgs.campaignType, ((MarketingCampaign)y.Entity).Category);
                    y.JObject.Add(ParseEventArgs.startDateTime, m.Start?.ToString("yyyy-MM-dd"));
                    y.JObject.Add(ParseEventArgs.sponsorslabel, SysCacheService.拿到One<User>(((MarketingCampaign)y.Entity).Sponsor)?.FullName);
                    var type = models.R.E.拿到One<MarketCampaignType>(m.Category);
                    y.JObject.Add("categoryName", type.Name);
                }
                // The sponsorslabel property, when parsed on its own, is filled from the cached
                // user in the same way.
                if (y.PropName == ParseEventArgs.sponsorslabel)
                {
                    y.JObject.Add(ParseEventArgs.sponsorslabel, SysCacheService.拿到One<User>(((MarketingCampaign)y.Entity).Sponsor)?.FullName);
                }
            };
            var q2 = this.B.U.QueryRelativeToMarketActivity(pager, campaignId, null).List<MarketingCampaign>().Select(a => a.ToJson(ret)).ToArray();
            var json = Request.ToGridData(q2, pager.TotalCount);
            return Json(json, JsonRequestBehavior.AllowGet);
        }
        #endregion
        #endregion
        #region 渠道维护
        /// <summary>
        /// Works like MarketAddOrEdit with channel permission codes. IsMaintain is checked with the
        /// code alone, not tied to the id.
        /// </summary>
        public ActionResult ChannelAddOrEdit(long id = 0)
        {
            SetCommJson();
            
            ViewBag.IsCanSave = CurrMbr.HasAuthorize(20416L, id);
            ViewBag.IsCanDel = CurrMbr.HasAuthorize(20417L, id);
            ViewBag.IsMaintain = CurrMbr.HasAuthorize(20402L);
            var ret = new SysActionResult();
            ret.OnParseProp += (x, y) =>
            {
                if (y.PropName == ParseEventArgs.id)
                {
                    y.Handled = true;
                    y.Val = id;
                }
            };
            var result = B.U.QueryChannelAddOrEdit(id).List().Cast<Channel>().FirstOrDefault().ToJson(ret);
            return View(result);
        }
        #endregion
        #region 市场调查表维护
        #region 方案明细维护
        /// <summary>
        /// Save and delete rights come from CanEdit and CanDel applied to the cached project's
        /// AddBy, which is null when the project isn't cached. ToJson(this) serializes through the
        /// controller's own handlers instead of a SysActionResult.
        /// </summary>
        public ActionResult ProbePrForE(long id = 0)
        {
            SetCommJson();
            ViewBag.Id = id;
            ViewBag.IsCanSave = models.R.CanEdit(CurrUser, SysCacheService.拿到One<MarketProbeProject>(id)?.AddBy);
            ViewBag.IsCanDel = models.R.CanDel(CurrUser, SysCacheService.拿到One<MarketProbeProject>(id)?.AddBy);
            var result = B.U.QueryMarketProbeProject(id).List().Cast<MarketProbeProject>().FirstOrDefault().ToJson(this);
            return View(result);
        }
        #endregion
        #endregion

        #region 线索管理
        /// <summary>
        /// Clue grid. When the pager has no sorts, it uses the request's sort and order, where
        /// "asc" means ascending; when either is missing it orders by Id descending. Each row
        /// starts with redBell false, and the bells are then set in three passes over q2.
        /// </summary>
        public ActionResult ClueDataPager()
        {
            var pager = new Brivenex.QDF.QueryProvider.Pager<Customer>(0);
            int currPage = 1;
            if (Request["page"] != null)
                currPage = Convert.ToInt32(Request["page"]);

            if (Request["rows"] != null)
                pager.PageSize = Convert.ToInt32(Request["rows"]);
            pager.PageIndex = currPage;
            if (pager.Sorts.Count == 0)
            {
                if (Request["order"] != null && Request["sort"] != null)
                    pager.OrderBy(Request["sort"], Request["order"] == "asc");
                else
                    pager.OrderBy(o => o.Id, false);
            }


            ViewBag.IsCanDel = CurrMbr.HasAuthorize(20215L);
            ViewBag.IsCanSave = CurrMbr.HasAuthorize(20212L);
            ViewBag.IsCanDel = CurrMbr.HasAuthorize(20213L);


            var ret = new SysActionResult();

            ret.OnParseEntity += (x, y) =>
            {
                MELVABEX.Models.Entity.Customer m = null;
                if (y.PropName == ParseEventArgs.Entity)
                {
                    m = y.Entity as Customer;
                    // Fill writes the customer's fields into the row before the redBell default is
                    // added.
                    Fill(y.JObject, m);
                    y.JObject.Add("redBell", false);
                }
            };
            var q2 = B.U.QueryClues(pager, null).List<Customer>().Select(a => a.ToJson(ret)).ToArray();
            // filterditems is a deferred query over q2 and is evaluated only at the removal loop,
            // after the bells have been set.
            var filterditems = (from item in q2
                                where ((dynamic)item).customerLevel == CreDiffLevels.BD
                                select item);
            // The ids of all rows on this page are collected so that only their worker records are
            // considered.
            var customers = (from item in q2
                             select (long)((dynamic)item).id);
            List<long> customerId = new List<long>();
            foreach (var item in customers)
            {
                customerId.Add(item);
            }
            var q = B.U.GetCustomerWorker().Where(w=>customerId.Contains(w.Customer));
            foreach (var item in q2)
            {
                // The first worker record per customer sets redBell to its HasRedBell; rows
                // without a worker keep false.
                var customerWorker = q.FirstOrDefault(w => w.Customer == (long)((dynamic)item).id);
                if (customerWorker != null)
                {
                    //设置红色小铃铛
                    ((dynamic)item).redBell = customerWorker.HasRedBell;
                }
            }
            // Customers at level BD are taken out of customerId, so the next pass cannot turn
            // their bell on.
            foreach (var item in filterditems)
            {
                customerId.Remove(((dynamic)item).id);
            }
            // Remaining customers whose AddBy is WebSiteContext.FuturesMember get redBell true,
            // overriding the worker value. For example, with rows 5 and 7 where 7 is BD and both
            // were added by that member, only row 5 is forced to true.
            var linkListener = (from item in Db.Fetch<Customer>(w => w.AddBy.Id == WebSiteContext.FuturesMember) where customerId.Contains(item.Id) select item);
            foreach (var item in linkListener)
            {
                ((dynamic)q2.FirstOrDefault(w => ((dynamic)w).id == item.Id)).redBell = true;
            }
            var json = Request.ToGridData(q2, pager.TotalCount);
            return Json(json, JsonRequestBehavior.AllowGet);
        }
        #endregion

        #region 所有的渠道
        /// <summary>
        /// Every channel is returned as a flat list of id and itemname, where itemname is the
        /// FullName.
        /// </summary>
        public ActionResult QueryAllChannels()
        {
            var result = Db.FetchAll<Channel>().Select(c=>new {
                id=c.Id,
                itemname = c.FullName
            }).ToList();
            return Json(result, JsonRequestBehavior.AllowGet);
        }
        #endregion
        #region 广告媒体评估和绩效评估
        #region 广告媒体评估
        /// <summary>
        /// The id goes only to ViewBag; the query takes no id, so the page shows the first
        /// BrandEvaluate row it returns. CanEdit and CanDel are checked for the user alone.
        /// </summary>
        public ActionResult MarketEvaluateAdvertisingAddOrEdit(long id = 0)
        {
            SetCommJson();
            ViewBag.Id = id;
            ViewBag.IsCanSave = models.R.CanEdit(CurrUser);
            ViewBag.IsCanDel = models.R.CanDel(CurrUser);
            var result = B.U.QueryMarketEvaluateAdvertisingAddOrEdit().List().Cast<BrandEvaluate>().FirstOrDefault().ToJson(this);
            return View(result);
        }
        #endregion
        #region 绩效评估
        /// <summary>
        /// 显示营销活动绩效评分 returns a pair: Item2 goes under marketingreports and Item1 under
        /// marketingeffects. The doubled braces escape the literal braces in string.Format, and the
        /// text is parsed back into a dynamic object for the view.
        /// </summary>
        public ActionResult MarketEvaluatePerformanceAddOrEdit(long id = 0)
        {
            SetCommJson();
            ViewBag.BrandId = id;

            var query = models.R.E.显示营销活动绩效评分(id);
            var result = string.Format(@"{{""marketingreports"":{0},""marketingeffects"":{1}}}",
                 JsonConvert.SerializeObject(query.Item2),
                 JsonConvert.SerializeObject(query.Item1));

            return View((dynamic)JsonConvert.DeserializeObject(result));
        }
        #endregion
        #endregion
        #region 公司分析
        /// <summary>
        /// The cached analysis is used when present; otherwise the action falls back to
        /// QueryMarketCompanyAddOrEdit. IsCanDel passes the id as the first argument with
        /// AuthCheckBehavior.Return.
        /// </summary>
        public ActionResult CompanyAddOrEdit(long id = 0)
        {
            SetCommJson();
            ViewBag.IsCanSave = CurrMbr.HasAuthorize(2020602L);
            ViewBag.IsCanDel = CurrMbr.HasAuthorize(id, behavior: MELVABEX.Utils.AuthCheckBehavior.Return);

            var target = SysCacheService.拿到One<CompetitorAnalysis>(id);
            dynamic result = string.Empty;
            if (target == null)
            {
                result = B.U.QueryMarketCompanyAddOrEdit(id).List().Cast<CompetitorAnalysis>().FirstOrDefault().ToJson(this);
            }
            else
            {
                result = target.ToJson(this);
            }
            return View(result);
        }
        #endregion
        #region 市场有礼攻略页面
        /// <summary>
        /// The customer property is rebuilt before the page is shown. ns collects the ids of
        /// channels whose decrypted Security equals the current member id as text, plus the
        /// Category of the dictionary entry whose Id is the customer's Channel. Only notices of
        /// activity id with a Notice in ns are considered.
        /// </summary>
        public ActionResult ForMarkActivityGift(long id, long cid)
        {
            SetCommJson();
            this.PackAjaxJson += (x, y) =>
            {
                if (y.PropName == "customer")
                {
                    var result = (dynamic)y.Val;
                    var userId = WebSiteContext.CurrentLoginMember(x).Id;
                    var ns = SysCacheService.拿到All<Channel>().Where(w => DesEncrypt.Decrypt(w.Security) == userId.ToString()).Select(w => w.Id).ToList();
                    var cns = SysCacheService.拿到All<DictionaryData>().Where(w => w.Id == result.Channel)?.FirstOrDefault()?.Category;
                    if ((object)cns != null)
                    {
                        ns.Add(cns.Value);
                    }
                    var matchingNotices = SysCacheService.拿到All<MarketActivity_Notice>().Where(w => w.MarketActivity == id && ns.Contains(w.Notice));
                    // Channel becomes long.MinValue unless some matching notice has IsNewCustomer
                    // equal to (Status == 2) or has Filter -1. For example, Status 2 with only one
                    // notice, IsNewCustomer false and Filter 5, gives long.MinValue; otherwise
                    // Channel.SpecialUser rewrites the channel for this member.
                    if (matchingNotices.Where(w => w.IsNewCustomer == (result.Status == 2)).Count() <= 0 && matchingNotices.Where(w => w.Filter == -1).Count() <= 0)
                    {
                        result.Channel = long.MinValue;

                    }
                    else {
                        result.Channel = Channel.SpecialUser(result.Channel, userId);
                    }
                    y.JObject.Add("customer", JValue.FromObject(result));


                    // avoid 1 is added when the activity's notice for the customer's channel
                    // category has Filter 16010014.
                    var chcategory = SysCacheService.拿到All<MarketActivity_Notice>().Where(w => w.MarketActivity == id)
                        .FirstOrDefault(w => w.Notice == cns);
                    if (chcategory != null && chcategory.Filter == 16010014)
                    {
                        y.JObject.Add("avoid", 1);
                    }

                    // Marking the property Handled makes the JObject additions above stand in for
                    // the raw customer value.
                    y.Handled = true;
                }
            };
            // cid is passed with id to QueryForMarkActivityGift, and the first campaign row is
            // serialized through the controller's handlers.
            var result1 = this.B.U.QueryForMarkActivityGift(id, cid).List().Cast<MarketingCampaign>().FirstOrDefault().ToJson(this);

            return View(result1);
        }

        #endregion
        #region 市场有礼访问表单led
        /// <summary>
        /// Uses the same notice matching as ForMarkActivityGift, but with cid 0 and no SpecialUser
        /// rewrite, so a matched customer keeps its original Channel.
        /// </summary>
        public ActionResult AttendForLed(long id)
        {
            SetCommJson();
            this.PackAjaxJson += (x, y) =>
            {
                if (y.PropName == "customer")
                {
                    var result = (dynamic)y.Val;
                    var userId = WebSiteContext.CurrentLoginMember(x).Id;
                    var ns = SysCacheService.拿到All<Channel>().Where(w => DesEncrypt.Decrypt(w.Security) == userId.ToString()).Select(w => w.Id).ToList();
                    var cns = SysCacheService.拿到All<DictionaryData>().Where(w => w.Id == result.Channel)?.FirstOrDefault()?.Category;
                    if ((object)cns != null)
                    {
                        ns.Add(cns.Value);
                    }
                    var matchingNotices = SysCacheService.拿到All<MarketActivity_Notice>().Where(w => w.MarketActivity == id && ns.Contains(w.Notice));
                    if (matchingNotices.Where(w => w.IsNewCustomer == (result.Status == 2)).Count() <= 0 && matchingNotices.Where(w => w.Filter == -1).Count() <= 0)
                    {
                        result.Channel = long.MinValue;

                    }
                    y.JObject.Add("customer", JValue.FromObject(result));
                    var chcategory = SysCacheService.拿到All<MarketActivity_Notice>().Where(w => w.MarketActivity == id)
                        .FirstOrDefault(w => w.Notice == cns);
                    if (chcategory != null && chcategory.Filter == 16010014)
                    {
                        y.JObject.Add("avoid", 1);
                    }//led屏幕强制两种模式

                    // The loop expects the JObject to hold an array key by the time customer is
                    // parsed. Each item's WeOrApp becomes Led when Channel is long.MinValue or the
                    // item says "网站", and 微信 otherwise.
                    foreach (dynamic item in y.JObject["array"])
                    {
                        if (result.Channel == long.MinValue)
                            item.WeOrApp = (int)(Models.Enum.效果终端.Led).ToInt();
                        else if (item.WeOrApp == "网站")
                            item.WeOrApp = (int)(Models.Enum.效果终端.Led).ToInt();
                        else
                            item.WeOrApp = (int)(Models.Enum.效果终端.微信).ToInt();
                    }
                    y.Handled = true;
                }
            };
            var result1 = this.B.U.QueryForMarkActivityGift(id, 0).List().Cast<MarketingCampaign>().FirstOrDefault().ToJson(this);

            return View(result1);
        }
        #endregion
        #region 活动表单新建或修改(方案明细)页面
        /// <summary>
        /// edit is stored as ViewBag.SUMId, and the campaign is read by id so the project handler
        /// can use its Category.
        /// </summary>
        public ActionResult MarketEffectsAddOrEdit(long id = 0, int edit = 0)
        {
            SetCommJson();
            var market = Db.Read<MarketingCampaign>(id);
            var ob = Request["ob"];

            ViewBag.SUMId = edit;
            var ret = new SysActionResult();
            ret.OnParseProp += (x, y) =>
            {

                // isHaveProject and isStatus are added without setting Handled; isStatus is true
                // only when Status is the string "1".
                if (y.PropName == ParseEventArgs.marketingCampaign)
                {
                    y.JObject.Add("isHaveProject", (y.Val as MarketingCampaign).MarketingCampaignProjects.Any());
                    y.JObject.Add("isStatus", (y.Val as MarketingCampaign).Status == "1");
                }
                if (y.PropName == "project")
                {
                    var m = y.Val as MarketingCampaignProject;
                    // The ob request value picks projectName: "4" gives an empty string, "2" gives
                    // GetMarketProbe of the campaign's Category, and any other value or none gives
                    // the project's Name.
                    if (ob == "4")
                    {
                        JValue projectName = new JValue("");
                        y.JObject.Add("projectName", projectName);
                    }
                    else
                    {
                        if (ob == "2")
                        {
                            y.JObject.Add("projectName", models.R.E.GetMarketProbe(market.Category));
                        }
                        else
                        {
                            y.JObject.Add("projectName", m.Name);
                        }
                    }
                    y.Handled = true;
                }
            };
            var result = B.U.QueryMarketActivityDelta(id).List().Cast<MarketingCampaign>().FirstOrDefault().ToJson(ret);
            return View(result);
        }
        #endregion
        #region 活动计划专刊维护-查询可用的群发模板
        /// <summary>
        /// With an id, the action shows that email content. With the default -1, it first calls
        /// 群发邮件 with status 未发送, the current member as author, and subject and ids from the
        /// request, then shows the content it created.
        /// </summary>
        public ActionResult SendTemplate(long id = -1)
        {

            SetCommJson();
            var memberShip = WebSiteContext.CurrentLoginMember(Session);
            var ret = new SysActionResult();
            ret.OnParseEntity += (x, y) =>
            {
                if (y.PropName == ParseEventArgs.Entity)
                {
                    var s = (EmailContent)y.Entity;
                    y.JObject.Add(ParseEventArgs.id, s.Id);
                    y.JObject.Add(ParseEventArgs.title, s.Subject);
                    y.JObject.Add("statusName", s.StatusName);
                    y.JObject.Add("targetobjectName", s.TargetObjectTypeName);
                    y.JObject.Add("addby", s.AddBy.UserName);

                    // hh is the 12-hour clock with no AM/PM mark, so 14:05 prints as 02:05.
                    // lastSaveDate is filled from AddTime as well.
                    y.JObject.Add(ParseEventArgs.AddTime, s.AddTime?.ToString("yyyy/MM/dd hh:mm"));
                    y.JObject.Add(ParseEventArgs.lastSaveDate, s.AddTime?.ToString("yyyy/MM/dd hh:mm"));
                }
            };
            if (id != -1)
            {
                var result = models.R.E.GetEmailContenById((long)id).ToJson(ret);
                return View(result);
            }
            else
            {
                var t = Request["subject"];
                var ids = Request["ids"];
                var p = new
                {
                    status = models.Enum.EmailContentStatusType.未发送.ToInt(),
                    author = memberShip.Id,
                    subject = t,
                    cbcrmids = ids
                };
                var ret1 = models.R.E.群发邮件(p);

                // PassiveObject is used as the new id only when it holds a long; any other value
                // makes the lookup use 0.
                var result = models.R.E.GetEmailContenById(ret1.PassiveObject as long? ?? (long)0).ToJson(ret);
                return View(result);
            }
        }
        #endregion

    }
}
