/*
 * Serves the knowledge base's category tree and document create, edit and delete actions as JSON.
 * Category reads go through the query factory with data-authority metadata and skip rows flagged
 * as in the recycle bin. Writes first check a rights code on the member and only then save or
 * update the bound model; deletion just sets the recycle-bin flag. Every action answers through
 * ToJson with a success flag, a message, "200" and an optional payload.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using Newtonsoft.Json.Linq;
using System.Linq.Expressions;
using System.Data.SqlClient;
using MELVABEX.Utility;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 知识库管理
    /// </summary>
    public partial class KnowledgeController : BaseController
    {
        /// <summary>
        /// Sent back by the write actions whenever HasAuthorize gives false.
        /// </summary>
        protected const string NOAUTHMESSAGE = "非常抱歉，您没有此功能的权限";      // 没权限提示消息

        /// <summary>
        /// 文档分类列表
        /// </summary>
        /// <param name="factory">数据层抽象工厂</param>
        /// <param name="pid">分类父Id</param>
        /// <returns></returns>
        [MELVABEX.Utils.SysLogFilter("文档分类列表")]//日志信息
        [HttpGet]
        public ActionResult KnowledgeSubList(ICBCRMQueryFactory factory, MemberShip memberShip,
            long? pid)
        {
            {
                //文档分类
                var pubCategorys = factory.Create<MELVABEX.Models.Entity.KnowledgeCategory>(true, new DataAuthAdapterMetaData(8010000, "", ""))
                    .Where(e => e.InRecycleBin == false).ToList();
                // A second query on the same source, so pubCategorys keeps every non-recycled
                // category while this one is narrowed to a single level.
                var categorys = factory.Create<MELVABEX.Models.Entity.KnowledgeCategory>(true, new DataAuthAdapterMetaData(8010000, "", ""))
                    .Where(e => e.InRecycleBin == false);
                // pid 1 is treated like no pid, and both return the top level (Parent null); for
                // example pid=5 returns the direct children of category 5.
                if (pid.HasValue && pid != 1)
                {
                    categorys = categorys.Where(e => e.Parent.Id == pid.Value);
                }
                else
                {
                    categorys = categorys.Where(e => e.Parent == null);
                }
                // cc is the returned level; each item below gets its direct children from
                // pubCategorys, only one level deep.
                var cc = categorys.OrderBy(e => e.Sort).ToList();
                //循环分类区数据
                foreach (var item in cc)
                {
                    //循环所有文档分类数据
                    foreach (var p in pubCategorys)
                    {
                        //判断父级文档存在时
                        if (p.Parent != null && p.Parent.Id == item.Id)
                        {
                            // The attached child is sent without its creator, its parent or its
                            // own sub-list; this also changes the same objects held in
                            // pubCategorys.
                            p.AddBy = null;
                            p.Parent = null;
                            p.children = null;
                            // children starts null and is created only when the first child is
                            // found, so items without children are returned with null.
                            if (item.children == null)
                            {
                                item.children = new List<MELVABEX.Models.Entity.KnowledgeCategory>();
                            }
                            item.children.Add(p);
                        }
                    }
                }
                return ToJson(true, "", "200", cc);
            }

        }

        /// <summary>
        /// 知识分类详情
        /// </summary>
        /// <param name="factory">数据层抽象工厂</param>
        /// <param name="model">分类信息</param>
        /// <param name="id">分类Id</param>
        /// <returns></returns>
        [HttpGet]
        [SysLogFilter("知识分类详情")]//日志信息，知识分类详情
        public ActionResult KnowledgeCategoryDetail(
            ICBCRMQueryFactory factory, KnowledgeCategory model, long id)
        {
            {
                // The response is whatever model binding produced; factory and id are not read
                // here.
                return ToJson(true, "", "200", model);
            }
        }


        /// <summary>
        /// 获取知识库文档类型
        /// </summary>
        /// <param name="factory">数据层抽象工厂</param>
        /// <returns></returns>
        [HttpGet]
        public ActionResult GetDictBusiness(ICBCRMQueryFactory factory)
        {
            {
                // Only enabled entries of dictionary 100085, ordered by Sort.
                var dicDatas = factory.Create<MELVABEX.Models.Entity.DictionaryData>(false, null)
                    .Where(e => e.Enable == true && e.DictionaryId == 100085);
                var dic = dicDatas.OrderBy(e => e.Sort).ToList();
                return ToJson(true, "", "200", dic);
            }

        }


        /// <summary>
        /// 文档新增
        /// </summary>
        [HttpPost]
        [SysLogFilter("新增知识")]
        [ValidateInput(false)]
        public ActionResult KnowledgeAdd(MELVABEX.Models.Entity.Knowledges model, MemberShip memberShip)
        {
            // The returned bool decides both whether Save runs and which message is sent.
            var result = memberShip.HasAuthorize(8010002, 0, MELVABEX.Utils.AuthCheckBehavior.Return);
            if (result)
            {
                model.Save(null);
            }
            // model.Id is returned so the client gets the key given by the save.
            return ToJson(result, result ? "" : NOAUTHMESSAGE, "200", model.Id);
        }

        /// <summary>
        /// 编辑
        /// </summary>
        /// <param name="model">实体</param>
        /// <param name="id">编辑主键</param>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("编辑知识")]
        [ValidateInput(false)]
        public ActionResult KnowledgeUpdate(MELVABEX.Models.Entity.Knowledges model, long id, MemberShip memberShip)
        {
            bool result;
            result = memberShip.HasAuthorize(8010003, 0, MELVABEX.Utils.AuthCheckBehavior.Return);
            if (result)
            {
                // id is not read; Update works on the bound model, so its Id has to come from
                // binding.
                model.Update();
            }
            return ToJson(result, result ? "" : NOAUTHMESSAGE, "200", model.Id);
        }

        /// <summary>
        /// 知识删除
        /// </summary>
        /// <param name="model">实体</param>
        /// <param name="id">删除id</param>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("删除知识")]
        [IgnoreValidateFilter]
        public ActionResult KnowledgeDel(MELVABEX.Models.Entity.Knowledges model, long id, MemberShip memberShip)
        {
            // Deleting needs rights code 8010004; the model goes to the recycle bin and is saved.
            bool result = memberShip.HasAuthorize(8010004, 0, MELVABEX.Utils.AuthCheckBehavior.Return);
            if (result)
            {
                // Soft delete: the row stays and only gets the recycle-bin flag, which is the same
                // flag the reads here filter on.
                model.InRecycleBin = true;
                model.Update();
            }
            return ToJson(result, result ? "" : NOAUTHMESSAGE, "200");
        }

        /// <summary>
        /// Returns a flat, Sort-ordered list in which each category points to its parent; with id 0
        /// a synthetic root with Id 1 is added.
        /// </summary>
        [SysLogFilter("查看知识分类")]
        [HttpGet]
        public ActionResult Category(ICBCRMQueryFactory factory, MemberShip curr, long id = 0)
        {
            {
                List<KnowledgeCategory> rs = factory.Create<MELVABEX.Models.Entity.KnowledgeCategory>(true,
								new DataAuthAdapterMetaData(8020000, "", ""))
								.Where(e => e.InRecycleBin == false).ToList();

                // Any positive id switches to filtering by the caller's department tree instead of
                // adding the root; the value of id is not otherwise used.
                if (id > 0)
                {
                    // Every row needs a Dept here, since e.Dept.Id is read.
                    rs = rs.Where(e => curr.BelongDeptTree.Contains(e.Dept.Id)).ToList();
                }
                else
                {
                    //添加默认的知识库节点
                    MELVABEX.Models.Entity.KnowledgeCategory parentChild
                      = new MELVABEX.Models.Entity.KnowledgeCategory()
                      {
                          Id = 1,
                          AddBy = null,
                          Name = string.Empty,
                          Sort = 0
                      };

                    // 这里认为数据不够完整时,树节点无法正确展现,则在内存运行时将某节点的父节点临时赋值为默认父节点
                    rs.ForEach(y =>
                    {
                        // A category with no parent, or whose parent is not in rs (for example
                        // recycled or outside the data rights), is hung under the Id 1 root, so
                        // the list has a single top; this reassignment is in memory only.
                        if (y.Parent == null || !rs.Select(x => x.Id).Contains(y.Parent.Id)) y.Parent = parentChild;
                    });
                    // The root is inserted after the reassignment, so it is never checked against
                    // itself. With Sort 0 and the stable OrderBy, it stays ahead of other Sort 0
                    // rows but after any negative Sort.
                    rs.Insert(0, parentChild);
                }

                //按Sort排序
                rs = rs.OrderBy(e => e.Sort).ToList();
                return ToJson(true, "", "200", rs);
            }

        }


    }
}
