/*
 * Serves the marketing screens for advertising materials, ad placements and gifts. Each write
 * action first checks the caller's permission for one module with AuthCheckBehavior.Return. When
 * that check fails, the action returns a JSON failure before touching any data. Otherwise it hands
 * the bound model to the base-controller helpers Add, UpdateWithModel or Delete and reports
 * through ToJson. The material listing builds a query by chaining optional filters, then sorts and
 * pages it. The dictionary endpoints return lookup lists for the filter and form dropdowns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Brivenex.QDF.Core;
using Brivenex.QDF.Core.Collections;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using MELVABEX.Controllers;
using System.Linq.Expressions;
using Brivenex.QDF.LinqToHqlProvider;
using Newtonsoft.Json;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 市场营销
    /// </summary>
    public partial class MarketController : BaseController
    {
        #region 广告素材
        /// <summary>
        /// 广告素材查询
        /// </summary>
        [SysLogFilter("查看广告素材")]
        public ActionResult AdvertisingMaterials(MemberShip user, ICBCRMQueryFactory factory, string name, long? contentFormat, long? materialType, long? mediaType, long? holidays, int pageIndex = 1, int pageSize = 20)
        {
            // With the Return behavior the check yields false rather than ending the request
            // itself, so the action exits here before any query is built.
            if (user.HasAuthorize(Modules.广告素材, 0, AuthCheckBehavior.Return) == false)
            {
                return ToJson(false, "您没有权限进行此操作", null);
            }
            // Data-authorization metadata for the same module goes to the query factory along with
            // the entity type.
            var q = factory.Create<AdvertisingMaterials>(true, new DataAuthAdapterMetaData(Modules.广告素材));
            // Items in the recycle bin are always excluded, whatever filters follow.
            q = q.Where(m => m.InRecycleBin == false);
            //如果广告素材名称存在
            if (name != null && name != "")
            {
                // A null or empty name skips this filter; otherwise the name is matched as a
                // substring rather than exactly.
                q = q.Where(m => m.Name.Contains(name));
            }
            // Each nullable filter is applied only when the request supplies it, and chained Where
            // calls combine the filters with AND.
            if (contentFormat != null)
            {
                q = q.Where(m => m.ContentFormat == contentFormat);
            }
            if (materialType != null)
            {
                q = q.Where(m => m.MaterialType == materialType);
            }
            if (mediaType != null)
            {
                // The media type is held as text, so the number is converted first and matched by
                // substring. For example, 12 becomes "12" and matches any stored MediaType that
                // contains "12" anywhere.
                string s = mediaType.ToString();
                q = q.Where(m => m.MediaType.Contains(s));
            }
            if (holidays != null)
            {
                q = q.Where(m => m.Holidays == holidays);
            }

            // Sorting by Id descending happens before paging, so each page is cut from a fixed
            // order.
            var pagers = q.OrderByDescending(m => m.Id).ToPagers(pageIndex, pageSize);


            //内容形式
            //媒介形式
            //素材类型
            //适用节日
            List<long> types = new List<long> { 100061, 100062, 100063, 100099 };

            var dicts = GetDictionaryList(types, factory, false);

            // The pager goes out as the data, and the per-row callback adds nothing.
            return ToJson(true, "", null, pagers, show =>
            {
            });
        }

        /// <summary>
        /// 广告素材筛选条件
        /// </summary>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult AdvertisingMaterialsGetDict(ICBCRMQueryFactory factory)
        {
            //内容形式
            List<DictionaryData> contents = GetDictionaryList(100061, factory, true);
            //媒介形式
            List<DictionaryData> mediaTypes = GetDictionaryList(100062, factory, true);
            //适用节日
            List<DictionaryData> holidays = GetDictionaryList(100099, factory, true);
            //素材类型
            List<DictionaryData> materialType = GetDictionaryList(100063, factory, true);

            // The property names of the anonymous object label the four lists in the response.
            return ToJson(true, "", null, new { contents, mediaTypes, holidays, materialType });
        }
        /// <summary>
        /// 广告素材 新增
        /// </summary>
        [HttpPost]
        [SysLogFilter("新增广告素材")]
        public ActionResult AdvertisingMaterialsAdd(MemberShip user, AdvertisingMaterials model)
        {
            if (user.HasAuthorize(Modules.广告素材_新增, 0, AuthCheckBehavior.Return) == false)
            {
                return ToJson(false, "您没有权限进行此操作", null);
            }
            // The second argument to Add is null here, in the same way as in every other Add call
            // in this controller.
            Add(model, null);
            // Id and AddTime are read from the model after Add returns, so the client receives the
            // values that Add leaves on the instance.
            return ToJson(true, "新增成功", null, new { model.Id, model.AddTime });
        }
        /// <summary>
        /// 广告素材 编辑
        /// </summary>
        [HttpPost]
        [SysLogFilter("编辑广告素材")]
        public ActionResult AdvertisingMaterialsUpdate(MemberShip user, ICBCRMQueryFactory factory, AdvertisingMaterials model, long id)
        {
            if (user.HasAuthorize(Modules.广告素材_编辑, 0, AuthCheckBehavior.Return) == false)
            {
                return ToJson(false, "您没有权限进行此操作", null);
            }
            // UpdateWithModel receives only the bound model.
            UpdateWithModel(model);
            return ToJson(true, "编辑成功", null);
        }
        /// <summary>
        /// 广告素材 删除
        /// </summary>
        [IgnoreValidateFilter]
        [HttpPost]
        [SysLogFilter("删除广告素材")]
        public ActionResult AdvertisingMaterialsDel(MemberShip user, AdvertisingMaterials model, long id)
        {
            if (user.HasAuthorize(Modules.广告素材_删除, 0, AuthCheckBehavior.Return) == false)
            {
                return ToJson(false, "您没有权限进行此操作", null);
            }
            // This delete action carries IgnoreValidateFilter, so the bound model goes to Delete
            // under that attribute.
            Delete(model);
            return ToJson(true, "删除成功", null);
        }
        #endregion

        #region 广告投放
        /// <summary>
        /// 查询条件
        /// </summary>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult AdvertisingGetDict(ICBCRMQueryFactory factory)
        {
            #region 
            //广告类型
            List<DictionaryData> types = GetDictionaryList(100110, factory, true);
            // Each dictionary row is reshaped into a Key/Value pair, where Key comes from Id and
            // Value from Data.
            var ad_type = types.Select(m => new
            {
                Key = m.Id,
                Value = m.Data,
            }).ToList();

            //平台
            List<DictionaryData> platforms = GetDictionaryChild(10134, factory, true);
            var platform = platforms.Select(m => new
            {
                Key = m.Id,
                Value = m.Data,
            }).ToList();
            #endregion
            return ToJson(true, "", null, new { ad_type, platform });
        }
        /// <summary>
        /// 广告投放新增
        /// </summary>
        [HttpPost]
        [SysLogFilter("新增广告投放")]
        public ActionResult AdvertisingAdd(MemberShip user, Advertising model)
        {
            // Each placement action guards on its own module permission, matching the pattern of
            // the material actions.
            if (user.HasAuthorize(Modules.广告投放_新增, 0, AuthCheckBehavior.Return) == false)
            {
                return ToJson(false, "您没有权限进行此操作", null);
            }
            // Add and the returned Id and AddTime follow the same path as AdvertisingMaterialsAdd.
            Add(model, null);
            return ToJson(true, "新增成功", null, new { model.Id, model.AddTime });
        }
        /// <summary>
        /// 广告投放编辑
        /// </summary>
        [HttpPost]
        [SysLogFilter("编辑广告投放")]
        public ActionResult AdvertisingUpdate(MemberShip user, ICBCRMQueryFactory factory, Advertising model, long id)
        {
            if (user.HasAuthorize(Modules.广告投放_编辑, 0, AuthCheckBehavior.Return) == false)
            {
                return ToJson(false, "您没有权限进行此操作", null);
            }
            // The bound placement model alone drives the update.
            UpdateWithModel(model);
            return ToJson(true, "编辑成功", null);
        }
        /// <summary>
        /// 广告投放删除
        /// </summary>
        [HttpPost]
        [IgnoreValidateFilter]
        [SysLogFilter("删除广告投放")]
        public ActionResult AdvertisingDel(MemberShip user, Advertising model, long id)
        {
            if (user.HasAuthorize(Modules.广告投放_删除, 0, AuthCheckBehavior.Return) == false)
            {
                return ToJson(false, "您没有权限进行此操作", null);
            }
            // The bound placement model is passed straight to Delete.
            Delete(model);
            return ToJson(true, "删除成功", null);
        }
        #endregion

        #region 礼品/赠品管理

        #region 礼品

        /// <summary>
        /// 新增礼品
        /// </summary>
        [HttpPost]
        [SysLogFilter("新增礼品/赠品")]
        public ActionResult MaterialsGiftAdd(MemberShip curr, MaterialsGift model)
        {
            // The gift actions keep the permission result in a flag, so one ToJson call serves
            // both the granted and the refused case.
            bool flag = curr.HasAuthorize(Modules.礼品管理_新增, 0, AuthCheckBehavior.Return);
            if (flag)
            {
                // Add runs only when permission is granted, and no Id or AddTime is sent back
                // afterwards.
                Add(model, null);
            }
            // The flag sets both the success value and the message, and the response carries no
            // data.
            return ToJson(flag, flag ? "新增成功" : "没有权限进行此操作", null, null);
        }

        /// <summary>
        /// 编辑礼品
        /// </summary>
        [HttpPost]
        [SysLogFilter("编辑礼品/赠品")]
        public ActionResult MaterialsGiftUpdate(MemberShip curr, MaterialsGift model, long id)
        {
            bool flag = curr.HasAuthorize(Modules.礼品管理_编辑, 0, AuthCheckBehavior.Return);
            if (flag)
            {
                // UpdateWithModel runs only when permission is granted, and a refusal changes
                // nothing.
                UpdateWithModel(model);
            }
            return ToJson(flag, flag ? "编辑成功" : "没有权限进行此操作", null, null);
        }
        #endregion
        #endregion
    }
}
