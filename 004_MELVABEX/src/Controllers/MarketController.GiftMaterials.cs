/*
 * Handles create, edit and delete requests for gift and giveaway items and their use records,
 * printed matter and materials and their use records, and coupons and their use records, and
 * serves the dictionary lists the materials screens use. Every write handler follows the same
 * path: it asks the current member for permission with a fixed code, chooses a reply message from
 * that answer, and calls Add, UpdateWithModel or Delete on the MVC-bound model only when
 * permission is granted. It then returns the permission flag and message through ToJson.
 * GetMaterialsDictionary needs no permission check; it loads two dictionaries and splits the
 * merged list into two named groups. The handlers keep no state of their own between requests.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using MELVABEX.Models;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;

namespace MELVABEX.Controllers
{
    public partial class MarketController : BaseController
    {
        #region 礼品赠品
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="curr">当前用户</param>
        /// <param name="id">对象ID</param>
        [HttpPost]
        [IgnoreValidateFilter]
        [SysLogFilter(@"删除礼品/赠品")]
        public ActionResult MaterialsGiftDel(MemberShip curr, MaterialsGift model, long id)
        {
            // With AuthCheckBehavior.Return the permission answer comes back as a flag. That lets
            // the handler still reply in JSON when access is denied, and the same flag later
            // decides both the message and whether the delete runs.
            bool auth = curr.HasAuthorize(2050104, 0, AuthCheckBehavior.Return);
            // The message is fixed before any data work, so a denied request returns the
            // no-permission text and an allowed one returns the success text.
            string retMessage = auth ? @"删除成功" : @"你没有权限.";

            // Without permission the database is not touched. The bound model is handed to Delete
            // exactly as the request filled it.
            if (auth)
                Delete(model);

            // The permission flag, not the outcome of Delete, is what goes back to the caller as
            // the success value.
            return ToJson(auth, retMessage, @"删除成功.", null); ;
        }
        #endregion

        #region 物料领用
        /// <summary>
        /// 物料领用_新增
        /// </summary>
        /// <param name="curr">当前用户</param>
        /// <param name="model">信息</param>
        [HttpPost]
        [SysLogFilter(@"新增礼品/赠品领用")]
        public ActionResult MaterialsGiftUseAdd(MemberShip curr, MaterialsGiftUse model)
        {
            // Each write action uses its own permission code, so rights to add, edit and delete
            // use records are granted separately.
            bool auth = curr.HasAuthorize(2050202, 0, AuthCheckBehavior.Return);
            string retMessage = auth ? @"保存成功" : @"你没有权限.";

            // Add receives the bound model and a null second argument, and it runs only after the
            // permission check passes.
            if (auth)
                Add(model, null);

            return ToJson(auth, retMessage, @"保存成功.", null); ;
        }

        /// <summary>
        /// Edits a gift or giveaway use record from the posted model, behind its own permission
        /// code.
        /// </summary>
        [HttpPost]
        [SysLogFilter(@"编辑礼品/赠品领用")]
        public ActionResult MaterialsGiftUseUpdate(MemberShip curr, MaterialsGiftUse model, long id)
        {
            bool auth = curr.HasAuthorize(2050203, 0, AuthCheckBehavior.Return);
            string retMessage = auth ? @"保存成功" : @"你没有权限.";

            // UpdateWithModel takes the posted model as a whole, so the request must carry
            // whatever fields the update relies on.
            if (auth)
                UpdateWithModel(model);

            return ToJson(auth, retMessage, @"保存成功.", null); ;
        }

        /// <summary>
        /// 物料领用_删除
        /// </summary>
        /// <param name="curr">当前用户</param>
        /// <param name="id">对象ID</param>
        [HttpPost]
        [IgnoreValidateFilter]
        [SysLogFilter(@"删除礼品/赠品领用")]
        public ActionResult MaterialsGiftUseDel(MemberShip curr, MaterialsGiftUse model, long id)
        {
            // Deleting a use record has its own permission code, separate from the code for
            // deleting the gift item itself.
            bool auth = curr.HasAuthorize(2050204, 0, AuthCheckBehavior.Return);
            string retMessage = auth ? @"删除成功" : @"你没有权限.";

            if (auth)
                Delete(model);

            return ToJson(auth, retMessage, @"删除成功.", null); ;
        }
        #endregion

        #region 印刷品/物料
        /// <summary>
        /// 印刷品/物料_新增
        /// </summary>
        /// <param name="curr">当前用户</param>
        /// <param name="model">信息</param>
        [HttpPost]
        [SysLogFilter(@"新增印刷品/物料")]
        public ActionResult MaterialsOrPrintAdd(MemberShip curr, MaterialsOrPrint model)
        {
            // Creates a printed-matter or material record, following the same check-then-act
            // pattern as the gift handlers.
            bool auth = curr.HasAuthorize(2050302, 0, AuthCheckBehavior.Return);
            string retMessage = auth ? @"保存成功" : @"你没有权限.";

            if (auth)
                Add(model, null);

            return ToJson(auth, retMessage, @"保存成功.", null); ;
        }

        /// <summary>
        /// Edits a printed-matter or material record from the posted model, behind its own
        /// permission code.
        /// </summary>
        [HttpPost]
        [SysLogFilter(@"编辑印刷品/物料")]
        public ActionResult MaterialsOrPrintUpdate(MemberShip curr, MaterialsOrPrint model, long id)
        {
            bool auth = curr.HasAuthorize(2050303, 0, AuthCheckBehavior.Return);
            string retMessage = auth ? @"保存成功" : @"你没有权限.";

            if (auth)
                UpdateWithModel(model);

            return ToJson(auth, retMessage, @"保存成功.", null); ;
        }

        /// <summary>
        /// 印刷品/物料_删除
        /// </summary>
        /// <param name="curr">当前用户</param>
        /// <param name="id">对象ID</param>
        [HttpPost]
        [IgnoreValidateFilter]
        [SysLogFilter(@"删除印刷品/物料")]
        public ActionResult MaterialsOrPrintDel(MemberShip curr, MaterialsOrPrint model, long id)
        {
            // Only a member who passes this check has the material record removed; anyone else
            // gets the no-permission message.
            bool auth = curr.HasAuthorize(2050304, 0, AuthCheckBehavior.Return);
            string retMessage = auth ? @"删除成功" : @"你没有权限.";

            if (auth)
                Delete(model);

            return ToJson(auth, retMessage, @"删除成功.", null); ;
        }

        /// <summary>
        /// 获取字典数据
        /// </summary>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult GetMaterialsDictionary(ICBCRMQueryFactory factory)
        {
            // These codes pick the dictionaries to load. They must match the DictionaryId values
            // filtered below, or their entries never reach the response.
            List<long> dicCode = new List<long>() {
                100034,//材料属性
                100042,
            };
            // SelectMany runs GetDictionaryList once per code and joins the results into one flat
            // list, keeping the order of the codes.
            var dicList = dicCode.SelectMany(c => GetDictionaryList(c, factory, true)).ToList();
            return ToJson(true, "", @"保存失败.", new
            {
                I = dicList.Where(a => a.DictionaryId == 100034).ToList(),//材料属性
                S = dicList.Where(a => a.DictionaryId == 100042).ToList(),//排序方式 
            });
        }
        #endregion

        #region 物料领用
        /// <summary>
        /// 物料领用_新增
        /// </summary>
        /// <param name="curr">当前用户</param>
        /// <param name="model">信息</param>
        [HttpPost]
        [SysLogFilter(@"新增印刷品/物料领用")]
        public ActionResult MaterialsOrPrintUseAdd(MemberShip curr, MaterialsUse model)
        {
            // Use records for printed matter and materials bind to MaterialsUse, not to
            // MaterialsOrPrint, and are guarded by their own codes.
            bool auth = curr.HasAuthorize(2050402, 0, AuthCheckBehavior.Return);
            string retMessage = auth ? @"保存成功" : @"你没有权限.";

            if (auth)
                Add(model, null);

            return ToJson(auth, retMessage, @"保存成功.", null); ;
        }

        /// <summary>
        /// Edits a printed-matter or material use record from the posted model.
        /// </summary>
        [HttpPost]
        [SysLogFilter(@"编辑印刷品/物料领用")]
        public ActionResult MaterialsOrPrintUseUpdate(MemberShip curr, MaterialsUse model, long id)
        {
            bool auth = curr.HasAuthorize(2050403, 0, AuthCheckBehavior.Return);
            string retMessage = auth ? @"保存成功" : @"你没有权限.";

            if (auth)
                UpdateWithModel(model);

            return ToJson(auth, retMessage, @"保存成功.", null); ;
        }

        /// <summary>
        /// 物料领用_删除
        /// </summary>
        /// <param name="curr">当前用户</param>
        /// <param name="id">对象ID</param>
        [HttpPost]
        [IgnoreValidateFilter]
        [SysLogFilter(@"删除印刷品/物料领用")]
        public ActionResult MaterialsOrPrintUseDel(MemberShip curr, MaterialsUse model, long id)
        {
            // A denied request skips Delete but still returns a normal JSON reply carrying the
            // false flag.
            bool auth = curr.HasAuthorize(2050404, 0, AuthCheckBehavior.Return);
            string retMessage = auth ? @"删除成功" : @"你没有权限.";

            if (auth)
                Delete(model);

            return ToJson(auth, retMessage, @"删除成功.", null); ;
        }
        #endregion

        #region 优惠券信息管理
        /// <summary>
        /// 优惠券_新增
        /// </summary>
        /// <param name="curr">当前用户</param>
        /// <param name="model">信息</param>
        [HttpPost]
        [SysLogFilter(@"新增优惠券")]
        public ActionResult MaterialsCouponAdd(MemberShip curr, MaterialsCoupon model)
        {
            // Coupon records follow the same pattern with their own permission codes.
            bool auth = curr.HasAuthorize(2050502, 0, AuthCheckBehavior.Return);
            string retMessage = auth ? @"保存成功" : @"你没有权限.";

            if (auth)
                Add(model, null);

            return ToJson(auth, retMessage, @"保存成功.", null); ;
        }

        /// <summary>
        /// Edits a coupon from the posted model, behind its own permission code.
        /// </summary>
        [HttpPost]
        [SysLogFilter(@"编辑优惠券")]
        public ActionResult MaterialsCouponUpdate(MemberShip curr, MaterialsCoupon model, long id)
        {
            bool auth = curr.HasAuthorize(2050503, 0, AuthCheckBehavior.Return);
            string retMessage = auth ? @"保存成功" : @"你没有权限.";

            if (auth)
                UpdateWithModel(model);

            return ToJson(auth, retMessage, @"保存成功.", null); ;
        }

        /// <summary>
        /// 优惠券_删除
        /// </summary>
        /// <param name="curr">当前用户</param>
        /// <param name="id">对象ID</param>
        [HttpPost]
        [IgnoreValidateFilter]
        [SysLogFilter(@"优惠券删除")]
        public ActionResult MaterialsCouponDel(MemberShip curr, MaterialsCoupon model, long id)
        {
            // Removes a coupon only when the member holds this delete permission.
            bool auth = curr.HasAuthorize(2050504, 0, AuthCheckBehavior.Return);
            string retMessage = auth ? @"删除成功" : @"你没有权限.";

            if (auth)
                Delete(model);

            return ToJson(auth, retMessage, @"删除成功.", null); ;
        }

        /// <summary>
        /// 优惠券领用 新增
        /// </summary>
        /// <param name="curr">当前用户</param>
        /// <param name="model">信息</param>
        [HttpPost]
        [SysLogFilter(@"新增优惠券领用")]
        public ActionResult MaterialsCouponUseAdd(MemberShip curr, MaterialsCouponUse model)
        {
            // Creating a coupon use record binds MaterialsCouponUse and is checked against its own
            // code.
            bool auth = curr.HasAuthorize(2050602, 0, AuthCheckBehavior.Return);
            string retMessage = auth ? @"保存成功" : @"你没有权限.";

            if (auth)
                Add(model, null);

            return ToJson(auth, retMessage, @"保存成功.", null); ;
        }

        /// <summary>
        /// Edits a coupon use record, following the same check-then-update pattern as the other
        /// edit handlers.
        /// </summary>
        [HttpPost]
        [SysLogFilter(@"编辑优惠券领用")]
        public ActionResult MaterialsCouponUseUpdate(MemberShip curr, MaterialsCouponUse model, long id)
        {
            bool auth = curr.HasAuthorize(2050603, 0, AuthCheckBehavior.Return);
            string retMessage = auth ? @"保存成功" : @"你没有权限.";

            // The update runs only when the check passed; either way the reply carries the same
            // permission flag and message.
            if (auth)
                UpdateWithModel(model);

            return ToJson(auth, retMessage, @"保存成功.", null); ;
        }

        #endregion
    }
}
