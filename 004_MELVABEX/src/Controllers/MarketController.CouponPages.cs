/*
 * Serves the coupon pages of the market module: a list page, a JSON query feeding its grid,
 * create, edit and view pages, and POST actions that save, switch on or off, and delete one
 * coupon. The query builds a SysActionResult and attaches two callbacks that add permission flags
 * and replace stored ids with display names while CatalogData._QueryCoupons produces the rows. The
 * save, switch and delete actions load the coupon first and check the user's permission against
 * its Publisher before calling the shared helpers. The edit and create pages share session state
 * under "imgIds", and the edit page also writes "editMaterialsCouponConsumItem" to the session.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 客户市场模块的控制器。
    /// </summary>
    public partial class MarketController : BaseController
    {
        /// <summary>
        /// 优惠券
        /// </summary>
        /// <returns></returns>
        public ActionResult MaterialsCoupons()
        {
            // Renders only the list shell; the grid rows come from QueryCoupons by POST.
            return View();
        }

        /// <summary>
        /// 优惠券查询
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public JsonResult QueryCoupons()
        {
            // Campaigns, activities and users are each loaded once per request, so every row's
            // name lookup in the callbacks below scans these in-memory lists.
            var curr = CurrentMembership;
            var campaigns = this.marketingCampaignService.GetAllMarketingCampaigns().ToList();
            var activitys = this.MarketActivityService.GetAll().ToList();
            var users = this.userService.GetAll().ToList();
            var ret = new SysActionResult();
            // Page-level flags are checked with owner 0 on the "Result" object, and row-level
            // flags use each row's Publisher, so one user can see update or delete on some rows
            // and not others.
            ret.OnParseEntity += (sender, args) =>
            {
                if (args.PropName == "Result")
                {
                    args.JObject.Add("HasQuery", curr.HasAuthorize(2050502L, 0L, AuthCheckBehavior.Return));
                    args.JObject.Add("HasView", curr.HasAuthorize(2050504L, 0L, AuthCheckBehavior.Return));
                }
                if (args.PropName == "Rows")
                {
                    // Each row entity is cast to MaterialsCoupon and its Publisher is read with
                    // .Value, so every listed coupon needs a publisher, or reading Value throws.
                    var entity = args.Entity as MaterialsCoupon;
                    // These are the same codes that SaveMaterialsCoupon and OnOrOff (2050503) and
                    // DeleteMaterialsCoupon (2050508) check, so the row flags match what the
                    // server enforces.
                    args.JObject.Add("HasUpdate", curr.HasAuthorize(2050503L, entity.Publisher.Value, AuthCheckBehavior.Return));
                    args.JObject.Add("HasView", curr.HasAuthorize(2050504L, entity.Publisher.Value, AuthCheckBehavior.Return));
                    args.JObject.Add("HasDelete", curr.HasAuthorize(2050508L, entity.Publisher.Value, AuthCheckBehavior.Return));
                }
            };
            // Adds a readable name next to each foreign id, such as PublisherName next to
            // Publisher; an empty or unmatched id gives an empty name, not an error.
            ret.OnParseProp += (sender, args) =>
            {
                if (args.PropName == "MaterialCombinations")
                {
                    // The combinations collection is only marked Handled and gets no field of its
                    // own in the row.
                    args.Handled = true;
                }
                else if (args.PropName == "Publisher")
                {
                    var fullName = "";
                    // A null or empty Publisher gives an empty name; a non-numeric value makes
                    // long.Parse throw; an id with no matching user also gives "".
                    if (args.Val != null && args.Val.ToString() != "")
                    {
                        var uid = long.Parse(args.Val.ToString());
                        var user = users.FirstOrDefault(d => d.Id == uid);
                        fullName = user == null ? "" : user.FullName;
                    }
                    args.JObject.Add("PublisherName", fullName);
                }
                else if (args.PropName == "Status")
                {
                    var statusName = "";
                    // Only "1" and "0" are mapped; any other value, for example "2", leaves
                    // StatusName empty.
                    if (args.Val != null && args.Val.ToString() == "1")
                    {
                        statusName = "开启";
                    }
                    else if (args.Val != null && args.Val.ToString() == "0")
                    {
                        statusName = "关闭";
                    }
                    args.JObject.Add("StatusName", statusName);
                }
                else if (args.PropName == "Campaign")
                {
                    var marketingname = "";
                    if (args.Val != null && args.Val.ToString() != "")
                    {
                        // For example, Campaign value "15" matches the campaign whose Id is 15 and
                        // yields its CampaignTheme; no match yields "".
                        var contractid = long.Parse(args.Val.ToString());
                        var campaign = campaigns.FirstOrDefault(c => c.Id == contractid);
                        marketingname = campaign == null ? "" : campaign.CampaignTheme;
                    }
                    args.JObject.Add("CampaignName", marketingname);
                }
                else if (args.PropName == "MarketActivity")
                {
                    var actname = "";
                    if (args.Val != null && args.Val.ToString() != "")
                    {
                        // Same lookup as for Campaign, but against market activities and their
                        // ActivityTheme.
                        var contractid = long.Parse(args.Val.ToString());
                        var activity = activitys.FirstOrDefault(c => c.Id == contractid);
                        actname = activity == null ? "" : activity.ActivityTheme;
                    }
                    args.JObject.Add("MarketActivityName", actname);
                }
            };
            // page and rows must be present and numeric, or int.Parse throws; query is handed on
            // as posted, together with ret and its two callbacks.
            var query = Request.Form["query"];
            var page = int.Parse(Request.Form["page"]);
            var rows = int.Parse(Request.Form["rows"]);
            var json = CatalogData._QueryCoupons(page, rows, query, ret);
            return Json(json);
        }

        /// <summary>
        /// 优惠券新建页面
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult CreateMaterialsCoupon()
        {
            // The supplier list feeds the create form.
            List<Customer> suppliers = this.marketingCampaignService.GetAllSuppliers().ToList();
            ViewBag.suppliers = suppliers;

            // The as-cast yields null when the session has no image list, so the view must accept
            // a null imgIds.
            ViewBag.imgIds = Session["imgIds"] as List<long>;
            return View();
        }

        /// <summary>
        /// 优惠券编辑页面
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult EditMaterialsCoupon()
        {
            // Without an id the request goes back to the list page.
            if (Request.QueryString["id"] != null)
            {
                // The loaded coupon is used without a null check, so the id must name an existing
                // coupon.
                long id = long.Parse(Request.QueryString["id"].ToString());
                var coupon = this.materialsService.Load(id);
                ViewBag.Name = coupon.CouponName;
                ViewBag.ConbinationName = coupon.ConbinationName;
                ViewBag.url = coupon.Photo;
                ViewBag.editmoney = coupon.TotalAmount;
                ViewBag.editcount = coupon.WriteOffNumbers;
                ViewBag.coupontype = coupon.MaterialsType;
                // "0" stands in for no activity, in both the id and distributionNumber entries.
                ViewBag.marketActivityId = coupon.MarketActivity == null ? 0.ToString() : coupon.MarketActivity.Id.ToString();
                ViewBag.actName = coupon.MarketActivity == null ? ResourceCommon.BU_Not_Found_Activitys : coupon.MarketActivity.ActivityTheme;
                ViewBag.distributionNumber = coupon.DistributionNumber == null ? 0.ToString() : coupon.DistributionNumber.ToString();
                ViewBag.terminalAssistType = coupon.TerminalAssistType;
                // Only combinations of type 3 are taken, and the ids of their MaterialsOrPrint
                // items are kept in the session for the same user's later requests under this key.
                var itemCoupons = (from item in coupon.MaterialCombinations
                                   where item.CombinationType == 3
                                   select new { item.MaterialsOrPrint.Id, item.MaterialsOrPrint.Name });
                Session["editMaterialsCouponConsumItem"] = itemCoupons.Select(x => x.Id).ToList();
                // key and coupontype default to "" and 优惠券. The two 消费 voucher types take the
                // coupon's own MaterialsOrPrint id as key; the other three listed types take the
                // activity id, or "0". Example: an 电子优惠券 coupon in activity 42 gets key "42".
                var key = "";
                var coupontype = (int?)EnumMaterialsCouponType.优惠券;
                if (coupon.MaterialsType == (int)EnumMaterialsCouponType.特业代金券_消费量达额_发代金券)
                {
                    // MaterialsOrPrint is read without a null check for these two types, so such
                    // coupons must have one.
                    key = coupon.MaterialsOrPrint.Id.ToString();
                    coupontype = (int?)EnumMaterialsCouponType.特业代金券_消费量达额_发代金券;
                }
                if (coupon.MaterialsType == (int)EnumMaterialsCouponType.特业代金券_特业消费满额_发代金券)
                {
                    key = coupon.MaterialsOrPrint.Id.ToString();
                    coupontype = (int?)EnumMaterialsCouponType.特业代金券_特业消费满额_发代金券;
                }
                if (coupon.MaterialsType == (int)EnumMaterialsCouponType.电子优惠券)
                {
                    key = coupon.MarketActivity == null ? 0.ToString() : coupon.MarketActivity.Id.ToString();
                    coupontype = (int?)EnumMaterialsCouponType.电子优惠券;
                }
                if (coupon.MaterialsType == (int)EnumMaterialsCouponType.特业代金券_特业或非特业消费满额_发代金券)
                {
                    key = coupon.MarketActivity == null ? 0.ToString() : coupon.MarketActivity.Id.ToString();
                    coupontype = (int?)EnumMaterialsCouponType.特业代金券_特业或非特业消费满额_发代金券;
                }
                if (coupon.MaterialsType == (int)EnumMaterialsCouponType.特业代金券_特业消费金额满额_核销享受优惠)
                {
                    key = coupon.MarketActivity == null ? 0.ToString() : coupon.MarketActivity.Id.ToString();
                    coupontype = (int?)EnumMaterialsCouponType.特业代金券_特业消费金额满额_核销享受优惠;
                }
                ViewBag.keyValue = key;
                // This replaces the raw MaterialsType set earlier, so any type outside the five
                // listed shows as 优惠券.
                ViewBag.coupontype = coupontype;
                // The tag-rule section shows only when TagRuleType is 3 and a rule is actually
                // attached.
                ViewBag.HasTagRule = coupon.TagRuleType == 3 && coupon.TagRule != null;
                // Imported detail numbers are matched to this coupon by CBDID equal to its id.
                var importNumbers = this.tagService.Queryable<CouponDefinitionDetail>().Where(x => x.CBDID == id).Select(x => x.DetailNumber).ToList();
                ViewBag.ImportNumbers = importNumbers;
                // Resets the session image list to empty, not null, so the next create page starts
                // with no images.
                Session["imgIds"] = new List<long>();
                return View();
            }
            else
            {
                return RedirectToAction("MaterialsCoupons");
            }
        }

        /// <summary>
        /// 编辑优惠券
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ActionName("EditMaterialsCoupon")]
        public JsonResult SaveMaterialsCoupon()
        {
            var result = new SysActionResult();
            // A missing or empty id is rejected before any parsing or loading.
            if (Request.Form["id"] == null || Request.Form["id"] == "")
            {
                return Json(new { IsSuccess = false, Msg = ResourceCommon.BU_Invalid_Param }, JsonRequestBehavior.AllowGet);
            }
            long vid = long.Parse(Request.Form["id"].ToString());

            // The coupon is loaded first so the update permission can be checked against its
            // publisher; the edit helper runs only after this check passes.
            if (!this.CurrentMembership.HasAuthorize(2050503L, this.materialsService.Load(vid).Publisher.Value, AuthCheckBehavior.Return))
            {
                return Json(new { IsSuccess = false, Msg = ResourceCommon.BU_NO_Authorization }, JsonRequestBehavior.AllowGet);
            }

            // The user name and the whole posted form are logged before the edit is applied.
            log.InfoFormat("USER:{0},编辑优惠券，form:{1}", CurrentMembership.Current.UserName, Request.Form);
            // _EditMaterialsCoupon receives the empty result object and reads the rest of the form
            // itself.
            return Json(_EditMaterialsCoupon(result), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 优惠券的开关
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public JsonResult OnOrOff()
        {
            // A val of 0 is answered as an invalid parameter, so only nonzero values reach the
            // switch helper; a missing or non-numeric val throws.
            if (Int32.Parse(Request.Form["val"].ToString()) == 0)
            {
                return Json(new { IsSuccess = false, Msg = ResourceCommon.BU_Invalid_Param }, JsonRequestBehavior.AllowGet);
            }
            int val = Int32.Parse(Request.Form["val"].ToString());
            long id = long.Parse(Request.Form["id"].ToString());
            // The same update permission as editing guards the switch, checked against the
            // coupon's publisher.
            if (!this.CurrentMembership.HasAuthorize(2050503L, this.materialsService.Load(id).Publisher.Value, AuthCheckBehavior.Return))
            {
                return Json(new { IsSuccess = false, Msg = ResourceCommon.BU_NO_Authorization }, JsonRequestBehavior.AllowGet);
            }
            return Json(_OnOrOffMaterialsCoupon(id, val), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 删除客户营销优惠券信息
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public JsonResult DeleteMaterialsCoupon()
        {
            if (Request.Form["ids"] == null || Request.Form["ids"] == "")
            {
                return Json(new { IsSuccess = false, Msg = ResourceCommon.BU_Invalid_Param }, JsonRequestBehavior.AllowGet);
            }
            // The "ids" field is parsed as one long, so a list such as "3,4" makes long.Parse
            // throw.
            var gId = long.Parse(Request.Form["ids"]);
            var gIdList = new List<long>() { gId };
            var materialsList = this.materialsService.Query(gIdList);
            // One coupon the user may not delete ends the request before anything is deleted.
            foreach (var item in materialsList)
            {
                if (!this.CurrentMembership.HasAuthorize(2050508L, item.Publisher.Value, AuthCheckBehavior.Return))
                {
                    return Json(new { IsSuccess = false, Msg = ResourceCommon.BU_NO_Authorization }, JsonRequestBehavior.AllowGet);
                }
            }
            // The user and form are logged only after every permission check has passed.
            log.InfoFormat("USER:{0},删除优惠券，form:{1}", CurrentMembership.Current.UserName, Request.Form);
            return Json(_DeleteMaterialsCoupons(materialsList, 1), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 客户营销优惠券的查看
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult MaterialsCouponLook()
        {

            if (Request.QueryString["id"] != null)
            {
                var sId = long.Parse(Request.QueryString["id"]);
                var gIdList = new List<long>() { sId };
                // Load is used without a null check, so the id must name an existing coupon.
                var materials = this.materialsService.Load(sId);
                ViewBag.Id = materials.Id;
                // Type 2 combinations become a text of number and unit per entry; numbers 5 and 3
                // with units "A" and "B" give "5A 3B ".
                var matNum = materials.MaterialCombinations.Where(x => x.CombinationType == 2);
                if (matNum != null)
                {
                     
                    string a = "";
                    foreach (var item in matNum)
                    {
                        a = a + item.MaterialsLnumber.ToString() + item.MaterialsOrPrint.Company + " ";
                    }
                    ViewBag.MatNumber = a;
                
                }               
                else
                {
                    ViewBag.MatNumber = "";
                }
                // Each type 1 entry overwrites temp, so the text shows the GiftTimes of the last
                // entry; 3 gives "只赠送3次".
                var times = materials.MaterialCombinations.Where(x => x.CombinationType == 1);
                if (times != null)
                {
                    string temp = "";
                    
                    foreach (var item in times)
                    {
                        temp ="只赠送"+ item.GiftTimes.ToString()+"次";
                    }
                    ViewBag.Times = temp;
                }
                else {
                    ViewBag.Times = "";
                     }
                var matCon = materials.MaterialCombinations.Where(x => x.CombinationType == 3).ToList();
                if (matCon != null)
                {
                    // The number and name shown here come from the coupon itself, not from the
                    // type 3 combinations.
                    ViewBag.materialsNumber = materials.MaterialsNumber.ToString();
                    if (materials.MaterialsOrPrint != null)
                    {
                        ViewBag.materialsName = materials.MaterialsOrPrint.Name;
                    }
                    else
                    {
                        ViewBag.materialsName = "";
                    }
                }
                else
                {
                    ViewBag.materialsNumber = "";
                    ViewBag.materialsName = "";
                }
                ViewBag.nums = materials.MaterialsNumber.ToString();
                ViewBag.Name = materials.CouponName;
                ViewBag.url = materials.Photo;
                ViewBag.ConbinationName = materials.ConbinationName;
                ViewBag.money = materials.TotalAmount;
                ViewBag.count = materials.WriteOffNumbers;
                // The names of the type 3 items are joined, each followed by a space, into one
                // display string.
                var itemCoupons = (from item in materials.MaterialCombinations
                                   where item.CombinationType == 3
                                   select new { item.MaterialsOrPrint.Id, item.MaterialsOrPrint.Name });

                var sb = new StringBuilder();
                var itemCouponNameList = itemCoupons.Select(x => x.Name).ToList();
                foreach (var name in itemCouponNameList)
                {
                    sb.Append(name + " ");
                }
                if (sb.ToString() != "")
                {
                    ViewBag.itemCoupons = sb.ToString();
                }
                else
                {
                    ViewBag.itemCoupons = "";
                }
                ViewBag.Campaign = materials.Campaign == null ? "" : materials.Campaign.CampaignTheme;
                ViewBag.MarketActivity = materials.MarketActivity == null ? "" : materials.MarketActivity.ActivityTheme;
                // A null MaterialsType shows as an empty type name.
                ViewBag.type = materials.MaterialsType == null ? "" : EnumMaterialsCouponTypeExt.FindNameByValue(EnumMaterialsCouponTypeExt.GetValues(), materials.MaterialsType.Value);
                ViewBag.Status = materials.Status == 1 ? "开启" : "关闭";
                ViewBag.notes = materials.Note;
                ViewBag.number = materials.CouponNumber;
                // The write-off path and reward type are shown by name through the enum lookups,
                // not as raw numbers.
                ViewBag.effectivepath = EnumWriteOffTypeExt.FindNameByValue(EnumWriteOffTypeExt.GetValues(), materials.ValidityPathType);
                ViewBag.gettype = EnumGetRewardTypeExt.FindNameByValue(EnumGetRewardTypeExt.GetValues(), materials.GetRewardType);
                ViewBag.componey = materials.Suppliers == null ? "" : materials.Suppliers.Name;
                // ValidityPathType picks one display: 1 shows Validity as a date, 2 as a day
                // count, 3 as minimum spend and surplus. Any other value sets none of these
                // entries.
                if (materials.ValidityPathType == 1)
                {
                    if (materials.Validity != null)
                    {
                        if (materials.Validity is DateTime)
                        {
                            // If the cast fails, the page shows a fixed error text instead of
                            // throwing.
                            try { DateTime? sd = (DateTime?)materials.Validity; ViewBag.Validity = sd.Value.ToString("yyyy-MM-dd"); }
                            catch { ViewBag.Validity = "时间格式错误"; }
                        }
                        else
                        {
                            ViewBag.Validity = "";
                        }
                    }
                }
                else if (materials.ValidityPathType == 2)
                {
                    if (materials.Validity != null)
                    {
                        if (materials.Validity is int)
                        {
                            // A Validity of 30 is shown as "30天".
                            ViewBag.YanQiTime = materials.Validity.ToString() + "天";
                        }
                        else
                        {
                            ViewBag.YanQiTime = "";
                        }
                    }
                    
                }
                else if (materials.ValidityPathType == 3)
                {
                    ViewBag.XiaoFeiB = materials.MinimumSpendingAmount;
                    ViewBag.XiaoFeiJ = materials.Surplus;
                }
                // Begin and end times follow the same pattern: null or a non-DateTime value shows
                // "", and a DateTime shows as yyyy-MM-dd.
                if (materials.EffectiveTimeBegin != null)
                {
                    if (materials.EffectiveTimeBegin is DateTime)
                    {
                        try { DateTime? sd = (DateTime?)materials.EffectiveTimeBegin; ViewBag.EffectiveTimeBegin = sd.Value.ToString("yyyy-MM-dd"); }
                        catch { ViewBag.EffectiveTimeBegin = "时间格式错误"; }
                    }
                    else
                    {
                        ViewBag.EffectiveTimeBegin = "";
                    }
                }
                else
                {
                    ViewBag.EffectiveTimeBegin = "";
                }
                if (materials.EffectiveTimeEnd != null)
                {
                    if (materials.EffectiveTimeEnd is DateTime)
                    {
                        try { DateTime? sd = (DateTime?)materials.EffectiveTimeEnd; ViewBag.EffectiveTimeEnd = sd.Value.ToString("yyyy-MM-dd"); }
                        catch { ViewBag.EffectiveTimeEnd = "时间格式错误"; }
                    }
                    else
                    {
                        ViewBag.EffectiveTimeEnd = "";
                    }
                }
                else
                {
                    ViewBag.EffectiveTimeEnd = "";
                }
                // Only TerminalAssistType 1 shows as 有偿; every other value, null included, shows
                // as 无偿.
                ViewBag.TerminalAssistType = materials.TerminalAssistType == 1 ? "有偿" : "无偿";
                ViewBag.DistributionNumber = materials.DistributionNumber == null ? 0.ToString() : materials.DistributionNumber.ToString();
                // NumberRule is cast to int and shown by its code-type name.
                ViewBag.NumberRule = EnumCouponNumberGenerateRule.CodeTypeFindNameByValue((int)materials.NumberRule);
                ViewBag.HasTagRule = materials.TagRuleType == 3 && materials.TagRule != null;
                var importNumbers = this.tagService.Queryable<CouponDefinitionDetail>().Where(x => x.CBDID == sId).Select(x => x.DetailNumber).ToList();
                ViewBag.ImportNumbers = importNumbers;
                return View();
            }
            // Without an id the request goes back to the list page, as in the edit page.
            return RedirectToAction("MaterialsCoupons");
        }     
    }
}
