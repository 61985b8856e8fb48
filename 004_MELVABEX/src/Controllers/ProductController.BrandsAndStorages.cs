/*
 * Serves product brand and storage data as JSON: filtered, paged listings plus permission-gated
 * create, edit and soft delete of brands. Listings start from a query factory given a
 * data-authorization descriptor, drop recycle-bin rows, add optional filters and then page. Brand
 * writes check a permission code with AuthCheckBehavior.Return and persist only when it passes,
 * replying with the outcome either way.
 */
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.Core.Collections;
using Brivenex.QDF.LinqToHqlProvider;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.SqlCommand;
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Runtime.CompilerServices;

namespace MELVABEX.Controllers
{
    public partial class ProductController : BaseController
    {
        #region 品牌相关
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SysLogFilter("查看产品品牌列表")]
        [HttpGet]
        public ActionResult Brand(ICBCRMQueryFactory model, MemberShip curr, String key, String categoryid, int pageIndex = 1, int pageSize = 20)
        {
            // The factory gets a data-auth descriptor for code 5040000, and recycled brands are
            // excluded before any other filter.
            var brands = model.Create<Brand>(true, new DataAuthAdapterMetaData(5040000, "品牌查询")).Where(p => p.InRecycleBin == false).AsQueryable();
            // Each filter is added only for a non-empty argument, so empty key and categoryid
            // return every non-recycled brand.
            if (!string.IsNullOrEmpty(categoryid))
            {
                brands = brands.Where(p => p.CategoryIds.Contains(categoryid));
            }
            if (!string.IsNullOrEmpty(key))
            {
                brands = brands.Where(p => p.Name.Contains(key));
            }
            // Newest brands come first by descending Id; with the defaults, page 1 holds the first
            // 20 rows.
            var pagers = brands.OrderByDescending(p => p.Id).ToPagers(pageIndex, pageSize);
            return ToJson(true, "", "success", pagers);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        [SysLogFilter("新增产品品牌")]
        public ActionResult BrandAdd(Brand model, MemberShip memberShip)
        {
            // Return behavior yields a bool instead of ending the request, so a denied call saves
            // nothing but still gets a JSON reply with the denial message.
            var hasAuthorize = memberShip.HasAuthorize(5040002, 0, AuthCheckBehavior.Return);
            if (hasAuthorize)
            {
                model.Save();
            }
            return ToJson(hasAuthorize, hasAuthorize ? "保存成功" : "你没有相关操作权限", "success");
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        [SysLogFilter("编辑产品品牌")]
        public ActionResult BrandUpdate(Brand model, long id, MemberShip memberShip)
        {
            var hasAuthorize = memberShip.HasAuthorize(5040003, 0, AuthCheckBehavior.Return);
            if (hasAuthorize)
            {
                // Update persists the bound model only after the permission check passes.
                model.Update();
            }
            return ToJson(hasAuthorize, hasAuthorize ? "保存成功" : "你没有相关操作权限", "success");
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SysLogFilter("删除产品品牌")]
        [IgnoreValidateFilter]
        [HttpPost]
        public ActionResult BrandDel(Brand model, long id, MemberShip memberShip)
        {
            var hasAuthorize = memberShip.HasAuthorize(5040004, 0, AuthCheckBehavior.Return);
            if (hasAuthorize)
            {
                // Deletion is soft: setting the flag hides the brand from the Brand listing, which
                // keeps only InRecycleBin == false.
                model.InRecycleBin = true;
                model.Update();
            }
            return ToJson(hasAuthorize, hasAuthorize ? "删除成功" : "你没有相关操作权限", "success");
        }
        #endregion
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpGet]
        [SysLogFilter("查看产品工作台")]
        public ActionResult Index()
        {
            return ToJson(true, "", "success");
        }
        #region 仓库管理
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SysLogFilter("查看仓库列表")]
        public ActionResult ProductStorage(
            ICBCRMQueryFactory factory,
            MemberShip memberShip,
            long? id,
            long? typeId,
            string keyword,
            int pageSize = 20,
            int pageIndex = 1
            )
        {
            // Unlike the brand listing, the storage listing checks permission first and returns
            // before querying when it fails.
            if (!memberShip.HasAuthorize(5061000, 0, AuthCheckBehavior.Return))
            {
                return this.ToJson(false, "你没有相关操作权限", "success");
            }
            var datas = factory.Create<Storage>(true, new DataAuthAdapterMetaData(5061000, "产品仓库")).Where(p => p.InRecycleBin == false);
            if (id.HasValue)
            {
                datas = datas.Where(p => p.Id== id);
            }
            if (typeId.HasValue)
            {
                datas = datas.Where(p => p.TypeId == typeId);
            }
            if(string.IsNullOrEmpty(keyword) == false)
            {
                // A keyword matches either the storage name or its number.
                datas = datas.Where(p => p.Name.Contains(keyword) || p.No.Contains(keyword));
            }
            var pagers = datas.ToPagers(pageIndex,pageSize);
            // Storage types come from dictionary 100112, created without the data-auth flag and
            // loaded in full.
            var types = factory.Create<DictionaryData>(false).Where(p => p.DictionaryId == 100112).ToList();

            // The callback replaces the reply's Data with an object carrying both the pagers and
            // the type list.
            return this.ToJson(true, "", "success",pagers,p=>
            {
                p.Data = new { pagers, types };
            });
        }
        #endregion
    }
}
