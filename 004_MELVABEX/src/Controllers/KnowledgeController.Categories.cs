/*
 * Handles knowledge-category and document-category requests and answers each with JSON. Add and
 * update persist only when HasAuthorize grants their permission code, yet they still reply and put
 * in a root parent with Id 1 when none is set. Delete gathers the category and every descendant
 * before removing them in one call. GetCategorySubIds builds SQL from config aliases and returns
 * the matching ids, led by -1. DocCategory lists document categories not in the recycle bin,
 * either hiding one id or hanging top-level entries under a built root, then sorts them by Sort.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using Brivenex.QDF.IDAL;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using System.Text;
using System.Data;


namespace MELVABEX.Controllers
{
    public partial class KnowledgeController : BaseController
    {
        #region 知识分类
        [SysLogFilter("新增知识分类")]
        [HttpPost]
        public ActionResult CategoryAdd(KnowledgeCategory model, MemberShip memberShip)
        {
            // The result is kept as a flag, so a denied caller gets the failure message instead of
            // a save.
            var flag = memberShip.HasAuthorize(8020002L, 0L, AuthCheckBehavior.Return);
            if (flag)
                model.Save(null);
            // This runs whether or not the save happened, so the reply always carries a parent
            // object.
            if (model.Parent == null)
            {
                model.Parent = new KnowledgeCategory();
                model.Parent.Id = 1;
                model.Parent.Name = base.getAlias("SqlKnowledge@melvabex.config.spr");
            }

            return ToJson(flag, flag ? "保存成功" : "EntityNoAccess, 没有足够的权限", "", model.Parent, IgnoreParseProp("", ""));
        }


        [SysLogFilter("编辑知识分类")]
        [HttpPost]
        public ActionResult CategoryUpdate(KnowledgeCategory model, MemberShip memberShip, long id)
        {
            var flag = memberShip.HasAuthorize(8020003L, 0L, AuthCheckBehavior.Return);
            if (flag)
                model.Update();
            if (model.Parent == null)
            {
                model.Parent = new KnowledgeCategory();
                model.Parent.Id = 1;
                model.Parent.Name = base.getAlias("SqlKnowledge@melvabex.config.spr");
            }

            return ToJson(flag, flag ? "修改成功" : "EntityNoAccess, 没有足够的权限", "", model.Parent, IgnoreParseProp("", ""));
        }


        [SysLogFilter("删除知识分类")]
        [HttpPost, IgnoreValidateFilter]
        public ActionResult CategoryDel(ICBCRMQueryFactory factory, KnowledgeCategory model, long id, MemberShip memberShip)
        {
            var flag = memberShip.HasAuthorize(8020004L, 0L, AuthCheckBehavior.Return);

            if (flag)
            {
                // Selects the category itself plus its direct children, then walks down each level
                // so that deeper descendants are included as well.
                var parentChilds = factory.Create<KnowledgeCategory>()
                    .Where(w => w.Id == model.Id || w.Parent.Id == model.Id).ToList();
                // Count is read again on each pass, so the rows that AddRange appends are visited
                // too, giving a level-by-level walk. For category 5 with child 6 and grandchild 7,
                // the list starts as [5,6]. Pass 0 skips 5, pass 1 appends 7, and pass 2 finds
                // nothing, so the loop ends.
                for (int i = 0; i < parentChilds.Count; i++)
                {
                    var pid = parentChilds[i].Id;
                    // The model's own children came from the first query, so querying them again
                    // here would add duplicates.
                    if (pid == model.Id)
                        continue;
                    parentChilds.AddRange(factory.Create<KnowledgeCategory>()
                        .Where(w => w.Parent.Id == pid).ToList());
                }
                // The category and all gathered descendants go to a single DeleteAll call.
                model.DeleteAll(parentChilds);
            }

            return ToJson(flag, flag ? "删除成功" : "EntityNoAccess, 没有足够的权限", "", null, null);
        }


        /// <summary>
        /// 获取知识分类树
        /// </summary>
        protected List<long> GetCategorySubIds(ICBCRMQueryFactory factory, long categoryId)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append(base.getAlias("SqlKnowledge@melvabex.config.spr"));
            sql.AppendFormat(base.getAlias("SqlKnowledge@melvabex.config.spr"), categoryId);
            sql.Append(base.getAlias("SqlKnowledge@melvabex.config.spr"));
            sql.Append(base.getAlias("SqlKnowledge@melvabex.config.spr"));

            // Only the first column of the first returned table is read.
            var dataSet = factory.Repository.Find(sql.ToString());
            List<long> subIds = new List<long> { -1 }; //防止因子ID列表为空，而检索出所有的文档

            if (dataSet != null && dataSet.Tables.Count > 0)
            {
                foreach (DataRow r in dataSet.Tables[0].Rows)
                {
                    // Each value goes through ToString and long.Parse, so an empty or non-numeric
                    // cell throws instead of being skipped.
                    subIds.Add(long.Parse(r[0].ToString()));
                }
            }

            return subIds;
        }

        #endregion

        #region 文档分类
        [SysLogFilter("查看文档分类")]
        [HttpGet]
        public ActionResult DocCategory(ICBCRMQueryFactory factory, MemberShip curr, long id = 0)
        {
            List<DocCategory> list;

            // The query carries data-authority metadata for code 8040000 keyed on Id, and recycled
            // categories are filtered out.
            var q = factory.Create<DocCategory>(true, new DataAuthAdapterMetaData(8040000L, "Id", "Id")).Where(w => w.InRecycleBin == false);
            list = q.ToList();

            if (id > 0)
            {
                //hidden node w while delete.
                list = list.Where(w => w.Id != id).ToList();
            }
            else
            {
                var parentChild = new DocCategory();
                parentChild.Id = 1;
                parentChild.Name = base.getAlias("SqlKnowledge@melvabex.config.spr");
                parentChild.Parent = null;
                parentChild.Depth = 0;
                parentChild.Path = string.Empty;
                parentChild.Sort = 0;
                parentChild.InRecycleBin = false;

                // Only entries without a parent are attached to the built root, so deeper nesting
                // stays as loaded.
                list.ForEach(c =>
                {
                    if (c.Parent == null)
                        c.Parent = parentChild;
                });

                // The root has Sort 0, and the later OrderBy is stable. It therefore stays ahead
                // of other Sort 0 entries but falls behind any with a negative Sort.
                list.Insert(0, parentChild);
            }

            //order by sort asc.
            list = list.OrderBy(o => o.Sort).ToList();

            return ToJson(true, "", "", list, sysOp => { });
        }


        [HttpGet]
        [SysLogFilter("文档分类详情")]
        public ActionResult DocCategoryDetail(ICBCRMQueryFactory factory, DocCategory model, long id)
        {
            // The response echoes the model as bound from the request.
            return ToJson(true, "", "", model, sysOp => { });
        }

        #endregion

    }
}
