/*
 * Serves the news section's read-only JSON endpoints: a front page of top-level sections, each
 * carrying its five newest articles; a filtered, paged article list; the full section list; and
 * the four newest articles matched by two fixed category strings. Every article query drops
 * recycle-bin rows and, except the section list, goes through the same data-auth metadata, so all
 * article reads share one access scope.
 */
using MELVABEX.Utils;
using Brivenex.QDF.LinqToHqlProvider;
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Brivenex.QDF.Core.Collections;
using MELVABEX.Models.Entity;
using System.IO;
using Brivenex.QDF.Core;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 办公协同模块控制器
    /// </summary>
    public partial class OfficeController : BaseController
    {
        /// <summary>
        /// 栏目集合
        /// </summary>
        [SysLogFilter("查看新闻中心", 0)]
        [ValidateInput(false)]
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult Articles(ICBCRMQueryFactory factory,MemberShip memberShip)
        {
            // Only top-level sections (ParentId 0) outside the recycle bin are loaded, in
            // ascending Sort order.
            var types = factory.Create<ArticlesType>().Where(t => !t.InRecycleBin && t.ParentId == 0).OrderBy(t => t.Sort).ToList();

            // Runs one article query per section, so three sections cost three extra round trips.
            foreach (var item in types)
            {
                // Appends up to five articles, newest first, to each section before it is
                // serialized.
                item.Articles.AddRange(factory.Create<Articles>(authAdapterMetaData: new DataAuthAdapterMetaData(4020100, "New", ""))
                    .Where(t => !t.InRecycleBin && t.TypeId == item.Id).OrderByDescending(t => t.AddTime).Take(5).ToList());
            }
            return this.ToJson(true, message: "成功", data: types);
        }

        /// <summary>
        /// 新闻列表
        /// </summary>
        /// <returns></returns>
        [SysLogFilter("查看新闻列表", 0)]
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult ArticlesList(ICBCRMQueryFactory factory, MemberShip memberShip, string key, long? category, long? type, int pageIndex = 1, int pageSize = 20)
        {
            IQueryable<Articles> arts=factory.Create<Articles>(authAdapterMetaData:new DataAuthAdapterMetaData(4020100, "New", ""));
            // Captures the request values in one object so the query lambdas below read them from
            // it.
            var flt = new { memberShip = memberShip, key = key, type = type, uid = memberShip.Current.Id };

            arts = arts.Where(t => !t.InRecycleBin);
            //关键字
            if (!string.IsNullOrEmpty(flt.key))
            {
                arts = arts.Where(t => t.Title.Contains(flt.key));
            }
            
            //分类
            if (category != null && category > 0)
            {
                var cF = new { cId = string.Format(@"{0}", category) };
                // Category is matched as a substring of its text, not as an exact value.
                arts = arts.Where(t => t.Category.Contains(cF.cId));
            }
        
            //栏目
            if (flt.type != null && flt.type > 0)
            {
                arts = arts.Where(t => t.TypeId == flt.type);
            }

            // Ordering by AddTime before paging keeps page boundaries stable between requests.
            var data = arts.OrderByDescending(t => t.AddTime).ToPagers(pageIndex, pageSize);

            return this.ToJson(true, message: "成功", data: data);
        }

        /// <summary>
        /// 栏目分类集合
        /// </summary>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult ArticlesTypes(ICBCRMQueryFactory factory)
        {
            // No filter is applied, so child sections and recycle-bin sections are returned too.
            var types = factory.Query<ArticlesType>().OrderBy(t => t.Sort).ToList();

            return this.ToJson(true, message: "成功", data: types, created: ParseAddByAction);
        }

        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult ArticlesOther(ICBCRMQueryFactory factory)
        {
            // An article matches if its Category text contains either fixed string; only the four
            // newest are kept.
            var data= factory.Query<Articles>(authAdapterMetaData: new DataAuthAdapterMetaData(4020100, "New", "")).Where(t =>!t.InRecycleBin&&(t.Category.Contains(@"12223") || t.Category.Contains(@"12222"))).OrderByDescending(t => t.AddTime).Take(4).ToList();
            return this.ToJson(true, message: "成功", data: data, created: foo => {

            });
        }
    }
}
