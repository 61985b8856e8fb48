/*
 * Serves JSON for the knowledge-base screens: category trees, document lists and single documents,
 * plus deletion, permanent removal and restore of documents. Read actions query DocCategory,
 * Documents and User through factory.Query and project rows into anonymous objects or JObject
 * trees. Write actions build a SysActionResult, attach OnParseEntity, OnParseProp, OnOperation and
 * OnCompleted handlers, and run the work through factory.NRepository.Execute. Several actions
 * split a comma-separated id string and parse each piece with long.Parse.
 */
using Common.Logging;
using MELVABEX.Controllers;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using MELVABEX.Utility;
using Brivenex.QDF.Core;
using Brivenex.QDF.IDAL;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NHibernate.Criterion;
using NHibernate.SqlCommand;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Brivenex.QDF.LinqToHqlProvider;

namespace MELVABEX.Controllers
{
    /**
    * 知识库管理控制器 Controller
    * Controller of knowledge manage class.
    */
    public partial class KnowledgeController : BaseController
    {
        /// <summary>
        /// 获取文档所属树的类型
        /// Get category by id or typeCode.
        /// </summary>
        /// <param name="id">分类的ID</param>
        /// <param name="typeCode">分类的类型</param>
        /// <returns></returns>
        public JsonResult GetCategory(long? id, long? typeCode) 
        { 
            // Stays null when neither argument is given, so the action then returns a JSON null.
            object listdata = null;
            if (id != null)
            {
                listdata = factory.Query<DocCategory>()
                    .Where(t => t.Isdelete == 0 && t.Parent.Id == id)
                    .OrderBy(o => o.Sort)
                    .Select(
                    t => new
                    {
                        text = t.Name,
                        id = t.Id,
                        complete = factory.Query<DocCategory>().HasChild(t),
                        iconCls = t.Icon,
                        action = t.Action
                    }
                    );
            }
            // Checked after the id branch, so when both arguments are set the typeCode query
            // replaces the id result. Only root rows (Parent.Id == 0) of that type are returned,
            // with Treeicon rather than Icon as the icon.
            if (typeCode != null)
            {
                listdata = factory.Query<DocCategory>()
                    .Where(t => t.Isdelete == 0 && t.TypeCode == typeCode && t.Parent.Id == 0)
                    .OrderBy(o => o.Sort)
                    .Select(
                    t => new
                    {
                        text = t.Name,
                        id = t.Id,
                        complete = factory.Query<DocCategory>().HasChild(t),
                        iconCls = t.Treeicon,
                        action = t.Action
                    }
                    );
            }
            
            // The Select is deferred, so the query runs while Json serializes it. Each row's
            // HasChild call is evaluated as part of that projection.
            return Json(listdata,JsonRequestBehavior.AllowGet);
        }


        #region 专家志愿者管理

        /// <summary>
        /// 按条件加载志愿者列表
        /// </summary>       
        public JsonResult Volunteers()
        {
            // No handler body is attached here, so the returned result carries only what
            // SysActionResult holds by default.
            SysActionResult ret = new SysActionResult();
            ret.OnParseEntity += (sender, args) =>
            {

            };
            return Json(ret, JsonRequestBehavior.AllowGet);
        }

        #endregion

        #region 常规方法实现

        /// <summary>
        /// 加载文档列表
        /// Get Documents by keyword and category
        /// </summary>
        /// <param name="keyword">搜索符</param>
        /// <param name="category">文档类型</param>
        /// <param name="idString">文档ID字符串</param>
        /// <returns></returns>
        public JsonResult GetDocuments(string keyword, long? category,string idString)
        {
            // An empty or null idString becomes "0" so that long.Parse has a value. A non-numeric
            // string still makes long.Parse throw FormatException before any result is built.
            string currIdString = string.IsNullOrEmpty(idString) ? "0" : idString;
            long currId = long.Parse(currIdString);

            SysActionResult ret = new SysActionResult();
            ret.OnParseEntity += (sender, args) =>
            {
                // The "print" flags are checked against id 0, not against a document. The "edit"
                // branch below passes the document's own Id.
                if (args.PropName.Equals("print"))
                {
                    args.JObject.Add("print", memberShip.HasAuthorize(8030002, 0, AuthCheckBehavior.Return));
                    args.JObject.Add("visit", memberShip.HasAuthorize(8030004, 0, AuthCheckBehavior.Return));
                }
                // Assumes args.Entity is a Documents. Any other entity gives null from the
                // as-cast, and reading document.Id would then throw.
                if (args.PropName.Equals("edit"))
                {
                    Documents document = args.Entity as Documents;
                    args.JObject.Add("edit", memberShip.HasAuthorize(8030003, document.Id, AuthCheckBehavior.Return));
                    args.JObject.Add("visit", memberShip.HasAuthorize(8030004, document.Id, AuthCheckBehavior.Return));
                }
            };
            ret.OnParseProp += (sender, args) =>
            {
                // Replaces the raw User with a small object holding author (UserName), fullname
                // and id.
                if (args.PropName.Equals("author"))
                {
                    User user = args.Val as User;
                    JObject htmlKeyValue = new JObject();
                    if (user != null)
                    {
                        htmlKeyValue.Add("author", user.UserName);
                        htmlKeyValue.Add("fullname", user.FullName);
                        htmlKeyValue.Add("id", user.Id);
                        args.JObject.Add(args.PropName, htmlKeyValue);
                    }
                    // Handled is set even when the user is null. In that case nothing is added, so
                    // the author key is simply left out of the row.
                    args.Handled = true;
                }
            };
            return Json(ret, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 更改文档所属树
        /// Change category and reset all.
        /// </summary>
        /// <param name="id">挂靠类型ID</param>
        /// <returns></returns>
        public JsonResult GetDocCategory(long id)
        {
            // Collects the ids of every user who owns at least one document in category id. These
            // ids are then used to pick categories linked to those same users.
            List<long> idsList = new List<long>();
            var users = factory.Query<User>()
                .Where(t => t.Documentses.Select(g => g.Category.Id).Contains(id));
            foreach (var user in users)
            {
                idsList.Add(user.Id);
            }

            var userIds = idsList.ToArray();
            // Keeps only categories whose Users contain at least one collected id. The label
            // appends that match count in full-width brackets, for example a category named
            // Reports with 3 matching users becomes "Reports（3）". If no user matched, userIds is
            // empty and the result is an empty list.
            var docCate = factory.Query<DocCategory>()
                .Where(t => t.Isdelete == 0 && t.Users.Where(g => userIds.ToList().Contains(g.Id)).Count() >= 1)
                .OrderBy(o => o.Sort)
                .Select(
                 t => new
                 {
                     text = t.Name + "（" + t.Users.Where(g => userIds.ToList().Contains(g.Id)).Count() + "）", //显示文档的数量
                     id = t.Id,
                     complete = true,
                     iconCls = t.Icon,
                     action = t.Action,
                     state = false
                 }
                );
            return Json(docCate, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 初始化文档的分类列表
        /// Init Document's treedata.
        /// </summary>
        /// <returns></returns>
        public JsonResult GetDocCateInit(long? typeCode)
        {
            // A null typeCode is passed straight into the predicate.
            var doccategory = factory.Query<DocCategory>()
                .Where(t => t.Isdelete == 0 && t.TypeCode == typeCode);

            List<DocCategory> ret = new List<DocCategory>();
            // Never reassigned, so a category that becomes a root below gets its Parent set to
            // null.
            DocCategory parentChild = null;
            Action<DocCategory> fnParent = null;

            // Declared before assignment so the lambda can be referenced by name. It runs once per
            // category and either nests it under its parent or makes it a root.
            fnParent = (m) =>
            {
                // A parent id of at least 1 that differs from the node's own id counts as a real
                // parent. The node is added to that parent's in-memory children list, not to ret.
                if (m.Parent != null && m.Parent.Id >= 1 && m.Id != m.Parent.Id)
                {
                    (m.Parent.children = m.Parent.children ?? new List<DocCategory>()).Add(m);
                    return;
                }

                // Nodes with no parent, parent id 0 or below, or a self-reference become roots.
                // Their Parent is cleared so the tree has no upward link.
                m.Parent = parentChild;
                ret.Add(m);
            };


            foreach (DocCategory m in doccategory)
            {
                fnParent(m);
            }

            Action<JArray, DocCategory> fnJArray = null;
            // Recursive writer: adds one JObject per category, then descends into children so the
            // output mirrors the tree built above.
            fnJArray = (_result, _model) =>
            {
                JObject _child = new JObject();
                // The node is added to the array before its fields are set. Because JObject is a
                // reference type, the later assignments still show in the output.
                _result.Add(_child);
                _child["id"] = _model.Id;
                _child["title"] = _model.Name;
                _child["name"] = _model.Name;
                _child["data"] = _model.Note;
                _child["icon"] = _model.Icon;
                _child["spread"] = true;
                _child["treeDropDown"] = _model.TreeDropDown;
                _child["treeDragDrop"] = _model.TreeDragDrop;
                _child["type"] = "item";
                var _children = new JArray();
                foreach (DocCategory cm in _model.children ?? new List<DocCategory>())
                {
                    fnJArray(_children, cm);
                }
                // Only nodes with children get a "children" array, and those nodes lose their
                // "id". Example: root A (id 1) with child B (id 2) becomes
                // [{title:"A",…,children:[{id:2,title:"B",…}]}], so only leaves carry ids.
                if (_children.Count > 0)
                {
                    _child["children"] = _children;
                    _child.Remove("id");
                }
            };

            // Roots are written in the order the query returned them.
            JArray res = new JArray();
            foreach (var cm in ret)
            {
                fnJArray(res, cm);
            }
            return Json(res, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 通过ID获得文档
        /// Get document by id
        /// </summary>
        /// <param name="id">文档的ID</param>
        /// <returns></returns>
        public JsonResult GetDocument(long id)
        {

            // The parse handlers below shape the single-document result; HasAuthorize is called
            // with the document's Id.
            SysActionResult ret = new SysActionResult();
            ret.OnParseEntity += (sender, args) =>
            {
                // Both branches mark the property handled, so no default value is written for
                // "visit" or "edit".
                if (args.PropName == "visit")
                {
                    memberShip.HasAuthorize(8030004, (args.Entity as Documents).Id, AuthCheckBehavior.Return);
                    args.Handled = true;
                    return;
                }
                if (args.PropName == "edit")
                {
                    memberShip.HasAuthorize(8030003, (args.Entity as Documents).Id, AuthCheckBehavior.Return);
                    args.Handled = true;
                    return;
                }
            };

            ret.OnParseProp += (sender, args) =>
            {
                // Nests the category as {id, name, sort}. When the category is null, all three are
                // empty strings, so the client always receives the same shape.
                if (args.PropName.Equals("category"))
                {
                    DocCategory category = args.Val as DocCategory;
                    JObject categoryKeyValue = new JObject();
                    if (category != null)
                    {
                        categoryKeyValue.Add(new JProperty("id", category.Id));
                        categoryKeyValue.Add(new JProperty("name", category.Name));
                        categoryKeyValue.Add(new JProperty("sort", category.Sort));
                    }
                    else
                    {
                        categoryKeyValue.Add(new JProperty("id", ""));
                        categoryKeyValue.Add(new JProperty("name", ""));
                        categoryKeyValue.Add(new JProperty("sort", ""));
                    }
                    args.JObject.Add(new JProperty("category", categoryKeyValue));
                    args.Handled = true;
                    return;
                }

                // Same author shaping as in GetDocuments: a null user leaves the author key out.
                if (args.PropName.Equals("author"))
                {
                    User user = args.Val as User;
                    JObject htmlKeyValue = new JObject();
                    if (user != null)
                    {
                        htmlKeyValue.Add("author", user.UserName);
                        htmlKeyValue.Add("fullname", user.FullName);
                        htmlKeyValue.Add("id", user.Id);
                        args.JObject.Add(args.PropName, htmlKeyValue);
                    }
                    args.Handled = true;
                }
            };
            return Json(ret, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 按条件删除文档
        /// Delete documents by category
        /// </summary>
        /// <param name="id">分类的ID</param>
        /// <returns></returns>
        public JsonResult DelDocuments(long id)
        {
            // Filled by OnOperation with the ids of the documents it receives. Its size is what
            // the completion log reports.
            List<long> deleteIds =new List<long>();
            SysActionResult ret = new SysActionResult(); //声明返回结果


            // Each recognized property name runs its HasAuthorize checks and is marked handled.
            // Names not listed here fall through untouched.
            ret.OnParseEntity += (sender, args) =>
            {

                if (args.PropName.Equals("add"))
                {

                    memberShip.HasAuthorize(8030001);
                    memberShip.HasAuthorize(8030002);
                    args.Handled = true;
                    return;
                }
                if (args.PropName.Equals("visit"))
                {

                    memberShip.HasAuthorize(8030004);
                    args.Handled = true;
                    return;
                }
                if (args.PropName.Equals("print"))
                {

                    memberShip.HasAuthorize(8030002);
                    memberShip.HasAuthorize(8030004);
                    args.Handled = true;
                    return;
                }
                if (args.PropName.Equals("edit"))
                {

                    memberShip.HasAuthorize(8030003);
                    args.Handled = true;
                    return;
                }
                if (args.PropName.Equals("delete"))
                {

                    memberShip.HasAuthorize(8030004);
                    args.Handled = true;
                    return;
                }
                if (args.PropName.Equals("print,edit,delete"))
                {

                    memberShip.HasAuthorize(8030004);
                    memberShip.HasAuthorize(8030003);
                    memberShip.HasAuthorize(8030004);
                    args.Handled = true;
                    return;
                }
            };

            // Assumes the model is a Documents. It records the id and sets Handled.
            ret.OnOperation += (model, args) =>
            {
                var documents = model as Documents;
                deleteIds.Add(documents.Id);
                args.Handled = true;
            };

            // Writes an action-log entry with the count of ids gathered in deleteIds.
            ret.OnCompleted += (model, args) => //操作完成后
            {
                LogHelper.ActionInfo("知识库管理", "已删除" + deleteIds.Count + "个文档。");
            };

            // Materialized before Execute. The base filter is Category.Id == id. WhereIf adds a
            // predicate only when its condition is true, so for id -1 or -2 the Isdelete test is
            // added on top of the category test.
            List<Documents> models = factory.Query<Documents>()
                .Where(t => t.Category.Id == id)//查出这个分类下的所有文档
                .WhereIf((x) => { return id == -1; }, t => t.Isdelete == 1)//回收站
                .WhereIf((x) => { return id == -2; }, t => t.Isdelete == 0)//全部文档
                .ToList();

            // Each loaded document has del() called on it inside the single Execute callback.
            factory.NRepository.Execute(ret, (_ret) =>
            {
                foreach (var m in models)
                {
                    m.del();
                }
                _ret.NotifyCompleted();
            });
            return Json(ret, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 按条件批量删除文档（删除操作由即时删除改为放入回收站，提供彻底删除操作）
        /// Batch delete documents by ids string.
        /// </summary>
        /// <param name="idsString">文档的ID字符串</param>
        /// <returns></returns>
        public JsonResult DeleteDocumentsByIds(string idsString)
        {
            // Blank entries such as those left by a trailing comma are dropped before parsing. A
            // null idsString makes Split throw NullReferenceException.
            string[] idsStringArray = idsString.Split(',').Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();
            List<long> deleteIds = new List<long>();
            SysActionResult ret = new SysActionResult(); //声明返回结果

            ret.OnParseEntity += (sender, args) =>
            {

                if (args.PropName.Equals("del"))
                {

                    memberShip.HasAuthorize(8030003);
                    args.Handled = true;
                    return;
                }
             
            };

            // Records each document model received, so the completion log can report how many were
            // handled.
            ret.OnOperation += (model, args) =>
            {
                Documents doc = model as Documents;
                deleteIds.Add(doc.Id);
                args.Handled = true;
            };
            ret.OnCompleted += (model, args) => //操作完成后
            {
                LogHelper.ActionInfo("知识库管理", deleteIds.Count + "个文档已移除回收站。", CurrentUser);
            };

            // Execute is called once per id, each with its own callback but the same ret. A
            // non-numeric entry throws from long.Parse, leaving any later ids unprocessed.
            for (int i = 0; i < idsStringArray.Length; i++)
            {
                long id = long.Parse(idsStringArray[i]);
                // id is declared inside the loop, so each callback sees its own value and not the
                // last one.
                factory.NRepository.Execute(ret, (_ret) =>
                {
                    Documents.DelAll(id);
                    _ret.NotifyCompleted();
                });
            }
            return Json(ret, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 彻底删除知识库文档(EXECUTE)
        /// </summary>
        /// <param name="idString"></param>
        /// <returns></returns>
        public JsonResult CompletelyDeleteDocumentsByIds(string idString)
        {
            // deletePhysicId holds Upload ids, while deleteIds mixes attachment-relation ids and
            // document ids. Both lists are shared by every Execute run below.
            string[] idsStringArray = idString.Split(',').Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();
            List<long> deletePhysicId = new List<long>();
            List<long> deleteIds = new List<long>();
            SysActionResult ret = new SysActionResult(); //声明返回结果

            ret.OnParseEntity += (sender, args) =>
            {

                if (args.PropName.Equals("del"))
                {

                    memberShip.HasAuthorize(8030003);
                    args.Handled = true;
                    return;
                }

            };

            // For each document model, gathers every attachment relation's id and Upload id, then
            // the document id itself.
            ret.OnOperation += (model, args) =>
            {
                Documents doc = model as Documents;
                // ToList never returns null, so the null check only matters for the Count test.
                List<DocAttachRel> attachList = factory.Query<DocAttachRel>().Where(t => t.Documents.Id == doc.Id).ToList();
                if(attachList != null && attachList.Count>0){
                    foreach(DocAttachRel rel in attachList){
                        deleteIds.Add(rel.Id);
                        deletePhysicId.Add(rel.Upload.Id); 
                    }
                }
                deleteIds.Add(doc.Id);
              
                args.Handled = true;
            };
            ret.OnCompleted += (model, args) => //操作完成后
            {
                LogHelper.ActionInfo("知识库管理", deleteIds.Count + "个文档已彻底删除。", CurrentUser);
            };

            // One Execute per id, all working on the same lists. Entries added by earlier runs are
            // still present and are walked again in later runs.
            for (int i = 0; i < idsStringArray.Length; i++)
            {
                long id = long.Parse(idsStringArray[i]);
                factory.NRepository.Execute(ret, (_ret) =>
                {
                    // Each id is matched against DocAttachRel.Documents.Id, and only the first
                    // match is taken. Its Documents link is cleared before del() is called on it.
                    foreach (var docRelId in deleteIds)
                    {
                        var DocMode = factory.Query<DocAttachRel>()
                            .Where(t => t.Documents.Id == docRelId)
                            .FirstOrDefault();
                        if (DocMode != null)
                        {
                            DocMode.Documents = null;
                            DocMode.del();
                        }
                    }
                    // Ids with no matching Upload row are skipped.
                    foreach (var phyId in deletePhysicId)
                    {
                        var phyMode = factory.Query<Upload>()
                            .Where(t => t.Id == phyId)
                            .FirstOrDefault();
                        if(phyMode!=null)
                            phyMode.del();
                    }
                    // The document row is looked up again by id, so an id that no longer exists is
                    // skipped without error.
                    var docModes = factory.Query<Documents>()
                        .Where(t => t.Id == id)
                        .FirstOrDefault(); 
                  
                    if (docModes != null)
                    { 
                        docModes.del(); 
                    }
                    _ret.NotifyCompleted();
                });
            }
            return Json(ret, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        ///文档空恢复（PUT）
        /// </summary>
        /// <param name="idString"></param>
        /// <returns></returns>
        public JsonResult RestoreDocumentByIds(string idString)
        {
            // Same parsing rules as the delete actions: blanks are dropped, and a non-numeric
            // entry throws.
            string[] idsStringArray = idString.Split(',').Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();
       
            SysActionResult ret = new SysActionResult(); //声明返回结果

            ret.OnParseEntity += (sender, args) =>
            {

                if (args.PropName.Equals("del"))
                {

                    memberShip.HasAuthorize(8030003);
                    args.Handled = true;
                    return;
                }

            };

            // Puts a document back in the active set by clearing Isdelete and stamping Uptime with
            // the local time.
            ret.OnOperation += (model, args) =>
            {
                Documents doc = model as Documents;
                doc.Uptime = DateTime.Now;
                doc.Isdelete = 0;
                args.Handled = true;
            };
            ret.OnCompleted += (model, args) => //操作完成后
            {
                LogHelper.ActionInfo("知识库管理", "文档已恢复至全部文档。", CurrentUser);
            };

            // Each id gets its own Execute callback over the shared ret.
            for (int i = 0; i < idsStringArray.Length; i++)
            {
                long id = long.Parse(idsStringArray[i]);
                factory.NRepository.Execute(ret, (_ret) =>
                {
                    // Missing ids are skipped. Found documents are handed to ret.AssembleModel and
                    // are not changed inside this callback.
                    Documents documents = factory.Query<Documents>().Where(t => t.Id == id).FirstOrDefault();
                    if (documents != null)
                    { 
                       ret.AssembleModel(documents);
                    } 
                    _ret.NotifyCompleted();
                });
            }
            return Json(ret, JsonRequestBehavior.AllowGet);
        }

        #endregion

    }
}
