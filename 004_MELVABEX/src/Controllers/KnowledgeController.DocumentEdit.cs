/*
 * Serves the knowledge module's document categories and documents as JSON actions. GetSubList
 * returns one level of categories, each with its direct children attached, and applies a result
 * set-up cached in static fields that all requests share. The category add, update and delete
 * actions and the document add and update actions check a numeric permission code first and only
 * then touch the model. The category delete gathers the whole subtree before deleting it. The
 * document actions stamp times and users, and DocumentDetail returns the bound model through its
 * own cached set-up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using NHibernate.Linq;
using MELVABEX.Utils;
using System.IO;

namespace MELVABEX.Controllers
{
    /// <Summary>
    ///知识模块
    /// </Summary>
    public partial class KnowledgeController : BaseController
    {
        /// <summary>Cached result set-ups of the category list and the document detail.</summary>
        private static Action<SysActionResult> cachedSubListSetup, cachedDocumentDetailSetup, subListSetup, documentDetailSetup;


        #region 文档分类

        /// <summary>
        /// Lists categories under pid, or the root categories when pid is missing or equals 1,
        /// sorted by Sort. Each category in the list gets its direct children attached from a full
        /// load of the non-recycled categories, so only two levels come back.
        /// </summary>
        [HttpGet]
        [SysLogFilter("文档分类列表")]
        public ActionResult GetSubList(ICBCRMQueryFactory factory, MemberShip memberShip, long? pid)
        {
           
           // This full load supplies the children. The filtered query below supplies the parents,
           // and both apply the same data-authorization metadata.
           var doc = factory.Create<DocCategory>(true, new DataAuthAdapterMetaData(8040000L, "Id", "Id")).Where(p => p.InRecycleBin == false).ToList();
             var list = factory.Create<DocCategory>(true, new DataAuthAdapterMetaData(8040000L, "Id", "Id")).Where(p => p.InRecycleBin == false);
             if (pid.HasValue && pid.Value != 1L)
                    {
                        list = list.Where(p => p.Parent.Id == pid.Value);

                    }
                    else
                    {
                        list = list.Where(p => p.Parent == null);

                    }
           
                 

             var lists = list.OrderBy(p => p.Sort).ToList();
            foreach (var parent in lists)
            {

                foreach (var children in doc)
                {
                    if (children.Parent != null)
                    {
                        if (children.Parent.Id == parent.Id)
                        {
                            // Before a child is attached, its AddBy, Parent and children are
                            // cleared, so an attached child carries no nested children of its own
                            // in the result.
                            children.AddBy = null;

                            children.Parent = null;
                            children.children = null;
                            if (parent.children == null)
                            {
                                parent.children = new List<DocCategory>();
                            }
                            parent.children.Add(children);

                        }
                    }
                }



            }

            // The static cache is filled from subListSetup on the first call that finds it null
            // and is then reused by every later request.
            if (cachedSubListSetup == null)
            {
                cachedSubListSetup = subListSetup;
            }
            return ToJson(true, "", "200", lists, cachedSubListSetup);
        }

        /// <Summary>
        ///新增文档分类
        /// </Summary>
        [HttpPost]
        [SysLogFilter("新增文档分类")]
        public ActionResult DocCategoryAdd(DocCategory model, MemberShip memberShip)
        {
            // Copies the posted values onto the model. The returned JSON skips model validation.
            TryUpdateModel(model);

            // With AuthCheckBehavior.Return, a failed check yields false instead of stopping the
            // request. The model is then returned unprepared, with NOAUTHMESSAGE.
            var authorized = memberShip.HasAuthorize(8040002L, 0L, AuthCheckBehavior.Return);//权限判断

            if (authorized)
            {
                model.SetAssociationsDefaultValueToSave();
            }

            return ToJson(authorized, authorized ? "保存成功" : NOAUTHMESSAGE, "200", model, IgnoreParseProp(null, null));//返回Json格式结果,避免模型验证.
        }

        /// <Summary>
        ///编辑文档分类
        /// </Summary>
        [HttpPost]
        [SysLogFilter("编辑文档分类")]
        public ActionResult DocCategoryUpdate(DocCategory model, long id, MemberShip memberShip)
        {
            TryUpdateModel(model);

            var authorized = memberShip.HasAuthorize(8040003L, 0L, AuthCheckBehavior.Return);

            // The route id overrides any Id in the posted values, whether or not the user is
            // authorized.
            model.Id = id;
            if (authorized)
            {
                model.SetAssociationsDefaultValueToSave();
            }
            return ToJson(authorized, authorized ? "修改成功" : NOAUTHMESSAGE, "200", model, IgnoreParseProp(null, null));//返回Json格式结果,避免模型验证.
        }


        /// <Summary>
        ///删除文档分类
        /// </Summary>
        [IgnoreValidateFilter]
        [HttpPost]
        [SysLogFilter("删除文档分类")]
        public ActionResult DocCategoryDel(ICBCRMQueryFactory factory, DocCategory model, long id, MemberShip memberShip)
        {
            DocCategory resultModel = null;
            if (ModelState.IsValid)
            {
                var authorized = memberShip.HasAuthorize(8040004L, 0L, AuthCheckBehavior.Return);
                if (authorized)
                {
                    resultModel = model;
                    // Starts with the category itself and its direct children.
                    var subList = factory.Create<DocCategory>(false, null).Where(p => p.Id == model.Id || p.Parent.Id == model.Id).ToList();//查出本分类及下属文档分类
                    // Count is read again on every pass, so the children appended here are visited
                    // as well, and descendants at every depth are collected. For example, if A is
                    // the parent of B and B is the parent of C: the list starts as [A, B]; A is
                    // skipped; B adds C; C adds nothing.
                    for (int i = 0; i < subList.Count; i++)
                    {
                        var pid = subList[i].Id;
                        if (pid == model.Id)
                            continue;
                        subList.AddRange(factory.Create<DocCategory>(false, null).Where(p => p.Parent.Id == pid).ToList());
                    }
                    model.DeleteAll(subList);//删除本分类及下属分类
                }
                // When the user is not authorized, the response carries an empty DocCategory
                // instead of the model.
                if (resultModel == null)
                {
                    resultModel = new DocCategory();
                    model.Id = id;
                    model.SetAssociationsDefaultValueToSave();//置关联默认值
                }
                return ToJson(authorized, authorized ? "删除成功" : NOAUTHMESSAGE, "200", resultModel, null);//返回Json格式结果,避免模型验证.
            }
            // Invalid model state returns failure with no data.
            return ToJson(false, "参数错误.", "200", null, null);//返回Json格式结果,避免模型验证.
        }


        #endregion 文档分类


        #region 文档

        /// <summary>
        /// Returns the two fixed document status options, Draft (1001) and Task_Com (1002), for the
        /// client to choose from.
        /// </summary>
        [HttpGet]
        public ActionResult MyFile()
        {
            var status = new List<object>();
            status.Add(new { id = 1001, code = "Draft", text = "草稿" });
            status.Add(new { id = 1002, code = "Task_Com", text = "定稿" });
            return ToJson(true, "", "200", status, null);
        }

        /// <Summary>
        ///新增文档
        /// </Summary>
        [SysLogFilter("新增文档")]
        [IgnoreValidateFilter]
        [HttpPost]
        public ActionResult DocumentsAdd(Documents model, MemberShip memberShip)
        {
            var authorized = memberShip.HasAuthorize(8030002L, 0L, AuthCheckBehavior.Return);
            if (authorized)
            {
                // The add time is set only for authorized requests, just before the model is
                // prepared.
                model.AddTime = DateTime.Now;
                model.SetAssociationsDefaultValueToSave();
            }
            // Only the new document's Id is returned, and it goes through ToJson2 instead of
            // ToJson.
            return ToJson2(authorized, authorized ? "保存成功" : NOAUTHMESSAGE, "200", model.Id, null);
        }

        /// <Summary>
        ///编辑文档
        /// </Summary>
        [IgnoreValidateFilter]
        [HttpPost]
        [SysLogFilter("编辑文档")]
        public ActionResult DocumentsUpdate(Documents model, MemberShip memberShip, long id)
        {
            var authorized = memberShip.HasAuthorize(8030003L, 0L, AuthCheckBehavior.Return);
            if (authorized)
            {
                model.LastUpDate = DateTime.Now;
                // The last editor is recorded as a User that holds only the current member's Id.
                model.LastUpDateBy = new User { Id = memberShip.Current.Id };
                model.SetAssociationsDefaultValueToSave();
            }
            return ToJson(authorized, authorized ? "修改成功" : NOAUTHMESSAGE, "200", model.Id, null);
        }

        /// <Summary>
        ///查看文档
        /// </Summary>
        [HttpGet]
        [SysLogFilter("查看文档")]
        public ActionResult DocumentDetail(Documents model, long id)
        {
            // This works like the category list cache: the set-up is taken from
            // documentDetailSetup once and is then shared by all detail requests.
            if (cachedDocumentDetailSetup == null)
            {
                cachedDocumentDetailSetup = documentDetailSetup;
            }
            return ToJson(true, "", "200", model, cachedDocumentDetailSetup);
        }

        #endregion 文档
    }
}
