/*
 * Serves JSON endpoints for editing, viewing and soft-deleting articles, managing article types,
 * listing related articles and posting comments. Most write actions call memberShip.HasAuthorize
 * with AuthCheckBehavior.Return and persist only when it returns true, then send that same boolean
 * to ToJson with a success or permission message. The detail and listing actions share lazily
 * assigned parser fields that point at ParseAddByAction and are handed to ToJson with the
 * serialized data. Saving an article refreshes its type record, and adding a comment increments
 * the parent article's comment count.
 */
#region

using System;
using System.Linq;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using System.Web.Mvc;

#endregion

namespace MELVABEX.Controllers
{
    public partial class OfficeController : BaseController
    {
        /// <summary>
        /// Each field caches a delegate to ParseAddByAction on first use in its matching action.
        /// The cache lives only as long as this controller instance.
        /// </summary>
        private Action<SysActionResult> articlesDetailParser, articlesTypeDetailParser, articlesAboutParser;

        #region 新闻信息

        /// <summary>
        ///     编辑新闻信息
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="model"></param>
        /// <param name="memberShip"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateInput(false)]
        [SysLogFilter("编辑新闻")]
        public ActionResult ArticlesEdit(ICBCRMQueryFactory factory, Articles model, MemberShip memberShip, long id)
        {
            // A null model or an Id of 0 is rejected before any permission check, so nothing is
            // saved and the failure JSON names "model".
            if (model == null || model.Id == 0)
            {
                return ToJson(false, "参数错误!", "model");
            }
            // The numeric code is checked with the Return behaviour, so a denied check yields
            // false here and the article is left unsaved.
            var limits = memberShip.HasAuthorize(4020103L, 0, AuthCheckBehavior.Return);
            if (limits)
            {
                model.Save();
                // The type id is wrapped in an object that the query lambda captures. For example,
                // TypeId 5 looks up ArticlesType 5 and refreshes it, while a TypeId of 0 or less
                // skips the lookup.
                var articleType = new { cid = model.TypeId };
                if (articleType.cid > 0)
                {
                    var type = factory.Query<ArticlesType>().Where(a => a.Id == articleType.cid).FirstOrDefault();
                    if (type != null)
                    {
                        // Refresh runs only after the article's Save and only when the type row
                        // exists.
                        type.Refresh();
                    }
                }
            }
            // The permission result doubles as the success flag in the response.
            return ToJson(limits, limits ? "新闻发布成功!" : "权限不足!", "model");
        }

        /// <summary>
        ///     查看新闻详细(token采集点击率)
        /// </summary>
        /// <param name="memberShip"></param>
        /// <param name="model"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Get)]
        [SysLogFilter("查看新闻详情")]
        public ActionResult ArticlesDetail(MemberShip memberShip, Articles model, long id)
        {
            //增加点击率
            model.Hits = model.Hits + 1;
            // Hits rises on every view, but the viewer id is added only once. With id 42, empty
            // Tokens become "42" and "7" becomes "7,42", while a TokenList that already contains
            // "42" is left unchanged.
            var empId = memberShip.Current.Id.ToString();
            if (!model.TokenList.Contains(empId))
            {
                model.Tokens = string.IsNullOrEmpty(model.Tokens)
                    ? empId
                    : model.Tokens + "," + empId;
            }
            // Update persists both the hit count and the token list before the model is
            // serialized.
            model.Update();
            if (articlesDetailParser == null)
            {
                articlesDetailParser = ParseAddByAction;
            }
            return ToJson(true, "", "model", model, articlesDetailParser);
        }

        /// <summary>
        ///     删除新闻
        /// </summary>
        /// <param name="model"></param>
        /// <param name="memberShip"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Get)]
        [IgnoreValidateFilter]
        [SysLogFilter("删除新闻")]
        public ActionResult ArticlesDel(Articles model, MemberShip memberShip, long id)
        {
            var limits = memberShip.HasAuthorize(4020104L, 0, AuthCheckBehavior.Return);
            if (limits)
            {
                // Deletion only sets the recycle-bin flag and updates the row. ArticlesAbout
                // filters these rows out.
                model.InRecycleBin = true;
                model.Update();
            }
            return ToJson(limits, limits ? "新闻删除成功!" : "权限不足!", "model");
        }

        #endregion

        #region 新闻类型管理

        /// <summary>
        ///     查看新闻类型
        /// </summary>
        /// <param name="model"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Get)]
        public ActionResult ArticlesTypeDetail(ArticlesType model, long id)
        {
            if (articlesTypeDetailParser == null)
            {
                articlesTypeDetailParser = ParseAddByAction;
            }
            return ToJson(true, "", "model", model, articlesTypeDetailParser);
        }

        /// <summary>
        ///     文章关联信息
        /// </summary>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Get)]
        public ActionResult ArticlesAbout(ICBCRMQueryFactory factory, long typeid, long articlesid, int topn = 6)
        {
            // The query is built with data-authorization metadata passed to the factory, keyed on
            // the Id column.
            var query = factory.Query<Articles>(true,
                new DataAuthAdapterMetaData(4020100L, "Id", ""));
            // For example, typeid 3, articlesid 10 and the default topn 6 return up to six type-3
            // articles that are not in the recycle bin, excluding article 10, with the highest Ids
            // first.
            var result = query.Where(a => a.InRecycleBin == false
                                          && a.TypeId == typeid
                                          && a.Id != articlesid).OrderByDescending(a => a.Id).Take(topn);
            if (articlesAboutParser == null)
            {
                articlesAboutParser = ParseAddByAction;
            }
            return ToJson(true, "", "model", result, articlesAboutParser);
        }

        /// <summary>
        ///     保存新闻类型
        /// </summary>
        /// <param name="model"></param>
        /// <param name="memberShip"></param>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("新增新闻分类")]
        public ActionResult ArticlesTypeAdd(ArticlesType model, MemberShip memberShip)
        {
            var limits = memberShip.HasAuthorize(4020202L, 0, AuthCheckBehavior.Return);
            if (limits)
            {
                model.Save();
            }
            return ToJson(limits, limits ? "新闻类型添加成功!" : "权限不足!", "model");
        }

        /// <summary>
        ///     文章类型编辑
        /// </summary>
        /// <param name="model"></param>
        /// <param name="memberShip"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("编辑新闻分类")]
        public ActionResult ArticlesTypeEdit(ArticlesType model, MemberShip memberShip, long id)
        {
            var limits = memberShip.HasAuthorize(4020203L, 0, AuthCheckBehavior.Return);
            if (limits)
            {
                // Editing calls Update on the bound model, whereas adding calls Save.
                model.Update();
            }
            return ToJson(limits, limits ? "新闻类型添加成功!" : "权限不足!", "model");
        }

        /// <summary>
        ///     文章类型删除
        /// </summary>
        /// <param name="model"></param>
        /// <param name="memberShip"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Get)]
        [SysLogFilter("删除新闻分类")]
        public ActionResult ArticlesTypeDel(ArticlesType model, MemberShip memberShip, long id)
        {
            var limits = memberShip.HasAuthorize(4020204L, 0, AuthCheckBehavior.Return);
            if (limits)
            {
                // Types are removed with Delete rather than the recycle-bin flag used for
                // articles.
                model.Delete();
            }
            return ToJson(limits, limits ? "新闻类型删除成功!" : "权限不足!", "model");
        }

        #endregion

        #region 文章评论

        /// <summary>
        ///     添加新闻评论
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="model"></param>
        /// <param name="memberShip"></param>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("发表评论")]
        public ActionResult ArticlesCommentAdd(ICBCRMQueryFactory factory, ArticlesComment model, MemberShip memberShip)
        {
            // EmpId is always overwritten with the current member's id, so any posted value is
            // ignored.
            model.EmpId = memberShip.Current.Id;
            model.Save();
            var aid = new { aid = model.ArticlesId };
            if (aid.aid > 0)
            {
                // The article is loaded through factory.Create and committed through the
                // repository. Both the Update call and SubmitChange are needed to store the new
                // count.
                var article =
                    factory.Create<Articles>().Where(a => a.Id == aid.aid).FirstOrDefault();
                if (article != null)
                {
                    // A count of 0 or below becomes 1, and a count of 4 becomes 5.
                    article.CommentCount = article.CommentCount > 0
                        ? article.CommentCount + 1
                        : 1;
                    factory.Repository.Update(article, "");
                    factory.Repository.SubmitChange();
                }
            }
            // Success is reported once the comment is saved, whether or not a parent article was
            // found.
            return ToJson(true, "评论发表成功!", "model");
        }

        #endregion
    }
}
