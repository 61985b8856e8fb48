/*
 * Serves the JSON endpoints for the knowledge base: reading a category by id or by name under a
 * parent, listing a category's documents with optional paging, creating or renaming and
 * re-parenting categories, soft-deleting categories, and re-saving or hard-deleting documents.
 * Each action reads its inputs from Request.Params and returns its result through Json with
 * AllowGet. Most actions do their data work inside SessionManager.UsingHibernateSession and build
 * a SysActionResult or an anonymous error object. The category read actions reduce Parent to an
 * Id/Name pair and OwnUser to a small user object, and add event-name and edit/delete permission
 * flags through OnParseEntity. The category save and delete actions check permissions first and
 * throw when the check fails.
 */
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    public partial class KnowledgeController : BaseController
    {
        /// <summary>
        /// Returns one KnowledgeCategory as JSON through DataFacade.ToJsonResult, with a property
        /// callback that shapes Parent and OwnUser and an entity handler that adds client flags.
        /// </summary>
        public ActionResult FormJson()
        {
            {
                // A missing id becomes an empty string and is passed on to ToJsonResult as is.
                var id = Request.Params["id"] ?? "";
                // Captured so the OnParseEntity handler can check the caller's permissions.
                var curr = memberShip;
                var ret = DataFacade.ToJsonResult<KnowledgeCategory>(id, null, args =>
                {
                    // Parent always becomes an object with Id and Name; a null parent gives both
                    // keys as empty strings, so the client can read Parent.Id without a null
                    // check.
                    if (args.PropName.Equals("Parent"))
                    {
                        var entity = args.Val as KnowledgeCategory;
                        var retJObject = new Newtonsoft.Json.Linq.JObject();
                        if (entity != null)
                        {
                            retJObject.Add(new Newtonsoft.Json.Linq.JProperty("Id", entity.Id));
                            retJObject.Add(new Newtonsoft.Json.Linq.JProperty("Name", entity.Name));
                        }
                        else
                        {
                            retJObject.Add(new Newtonsoft.Json.Linq.JProperty("Id", ""));
                            retJObject.Add(new Newtonsoft.Json.Linq.JProperty("Name", ""));
                        }

                        args.JObject.Add(new Newtonsoft.Json.Linq.JProperty("Parent", retJObject));
                        args.Handled = true;
                    }
                    else if (args.PropName.Equals("OwnUser"))
                    {
                        // Only UserName, FullName and Id of the owner are emitted; Handled is set
                        // even when the owner is null, and in that case this callback adds no
                        // OwnUser key.
                        var user = args.Val as MELVABEX.Models.Entity.User;
                        if (user != null)
                        {
                            var userJObject = new Newtonsoft.Json.Linq.JObject();
                            userJObject.Add("UserName", user.UserName);
                            userJObject.Add("FullName", user.FullName);
                            userJObject.Add("Id", user.Id);
                            args.JObject.Add(args.PropName, userJObject);
                        }

                        args.Handled = true;
                    }
                });

                // Adds fixed client fields to each parsed entity: the event name, edit and delete
                // rights for knowledge maintenance, isLeaf always true, and the creator's full
                // name.
                ret.OnParseEntity += (sender, args) =>
                {
                    args.JObject.Add("_eventName", "Knowledge");
                    // Each permission code is the function enum plus the operation enum, cast to
                    // int; both flags are checked against the captured member.
                    args.JObject.Add("isAuthEdit", curr.HasAuthorize((int)(Function.知识库维护 + Operation.编辑)));
                    args.JObject.Add("isAuthDel", curr.HasAuthorize((int)(Function.知识库维护 + Operation.删除)));
                    args.JObject.Add("isLeaf", true);
                    var entity = args.Entity as KnowledgeCategory;
                    if (entity != null)
                    {
                        // An entity without an owner gets an empty _createUser string.
                        args.JObject.Add("_createUser", entity.OwnUser != null ? entity.OwnUser.FullName : "");
                    }
                };

                return Json(ret, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Finds the newest category with a given name under a given parent. Result is false when
        /// parentId is not a number, the parent does not exist, or no category matches.
        /// </summary>
        public ActionResult FormJsonByName()
        {
            {
                var categoryName = Request.Params["categoryName"] ?? "";
                var parentId = Request.Params["parentId"] ?? "";
                var curr = memberShip;
                var res = new SysActionResult();
                long tmpLong;
                // A non-numeric parentId skips the lookup entirely, so RecordCount and Entity are
                // never set in that case.
                if(long.TryParse(parentId, out tmpLong) == false)
                    res.Result = false;
                else
                {
                    var parent = MELVABEX.Models.DataFacade.GetById<MELVABEX.Models.Entity.KnowledgeCategory>(tmpLong);
                    if(parent == null)
                        res.Result = false;
                    else
                    {
                        // Positional HQL parameters bind the name and the parent entity; sorting
                        // by CrtTime descending puts the newest match first.
                        var sql = 
                            "from KnowledgeCategory where Name = ? and Parent = ? order by CrtTime desc";
                        var q = SessionManager.CreateQuery(sql);
                        q.SetParameter(0, categoryName);
                        q.SetParameter(1, parent);
                        // The total number of matches is taken by listing every matching row
                        // before the query is limited.
                        var cnt = q.List().Count;
                        // With at most one row from offset 0, UniqueResult yields the newest
                        // match; for example, three categories named alike give cnt 3 and only the
                        // latest one is returned.
                        q.SetMaxResults(1);
                        q.SetFirstResult(0);
                        var r = q.UniqueResult<KnowledgeCategory>();
                        // On a hit, Parent is set to the parent instance loaded above.
                        if(r == null)
                            res.Result = false;
                        else
                            r.Parent = parent;
                        // RecordCount and Entity are both set even when no match was found; in
                        // that case Entity is null and Result is false.
                        res.SetData("RecordCount", cnt);
                        res.SetData("Entity", r);
                    }
                }

                // Uses the same Parent and OwnUser projection as FormJson.
                res.ParseValidResult<KnowledgeCategory>(null, args => {
                    if (args.PropName.Equals("Parent"))
                    {
                        var entity = args.Val as KnowledgeCategory;
                        var retJObject = new Newtonsoft.Json.Linq.JObject();
                        if (entity != null)
                        {
                            retJObject.Add(new Newtonsoft.Json.Linq.JProperty("Id", entity.Id));
                            retJObject.Add(new Newtonsoft.Json.Linq.JProperty("Name", entity.Name));
                        }
                        else
                        {
                            retJObject.Add(new Newtonsoft.Json.Linq.JProperty("Id", ""));
                            retJObject.Add(new Newtonsoft.Json.Linq.JProperty("Name", ""));
                        }

                        args.JObject.Add(new Newtonsoft.Json.Linq.JProperty("Parent", retJObject));
                        args.Handled = true;
                    }
                    else if (args.PropName.Equals("OwnUser"))
                    {
                        var user = args.Val as MELVABEX.Models.Entity.User;
                        if (user != null)
                        {
                            var userJObject = new Newtonsoft.Json.Linq.JObject();
                            userJObject.Add("UserName", user.UserName);
                            userJObject.Add("FullName", user.FullName);
                            userJObject.Add("Id", user.Id);
                            args.JObject.Add(args.PropName, userJObject);
                        }

                        args.Handled = true;
                    }
                });

                // Sets the same client flags as FormJson, but the creator's name goes under the
                // key Create_User instead of _createUser.
                res.OnParseEntity += (sender, args) =>
                {
                    args.JObject.Add("_eventName", "Knowledge");
                    args.JObject.Add("isAuthEdit", curr.HasAuthorize((int)(Function.知识库维护 + Operation.编辑)));
                    args.JObject.Add("isAuthDel", curr.HasAuthorize((int)(Function.知识库维护 + Operation.删除)));
                    args.JObject.Add("isLeaf", true);
                    var entity = args.Entity as KnowledgeCategory;
                    if (entity != null)
                    {
                        args.JObject.Add("Create_User", entity.OwnUser != null ? entity.OwnUser.FullName : "");
                    }
                };

                return Json(res, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// 知识库首页，文档的分页
        /// </summary>
        /// <returns>执行结果。Entity存放知识文档记录列表</returns>
        public ActionResult MainInfoJsonByCategory()
        {
            // Every paging, filter and sort input has a default, so a request with only id still
            // builds a query: flag 1, range 20, page 1 of 15 rows, sorted by Name ascending.
            var id = Request.Params["id"] ?? "";
            var search = Request.Params["$search"] ?? "0";
            var flag = Request.Params["$flag"] ?? "1";
            var range = Request.Params["$range"] ?? "20";
            var isrecur = Request.Params["$isrecur"] ?? "false";
            var page = Request.Params["page"] ?? "1";
            var rows = Request.Params["rows"] ?? "15";
            var sidx = Request.Params["sidx"] ?? "Name";
            var sord = Request.Params["sord"] ?? "asc";
            // sidx and sord are concatenated straight into the order by clause, so sidx must look
            // like a property path such as Parent.Name, and anything else falls back to Name.
            if (!System.Text.RegularExpressions.Regex.IsMatch(sidx, @"^[A-Za-z_][A-Za-z0-9_.]*$"))
                sidx = "Name";
            // Any sort order other than desc, in any case, becomes asc.
            sord = sord.ToLower() == "desc" ? "desc" : "asc";
            var curr = CurrentUser;
            var ret = SessionManager.UsingHibernateSession(s =>
            {
                var res = new SysActionResult();
                long tmpLong;
                // A non-numeric category id gives Result false with no data.
                if (long.TryParse(id, out tmpLong) == false)
                {
                    res.Result = false;
                }
                else
                {
                    int pg, pgsz;
                    Dictionary<string, string> dict;
                    // whereClause carries positional placeholders in ParameterizedSql, and dict
                    // holds their values.
                    var whereClause = CmHelper.ParseSearchCondition(search ?? "", out dict);
                    var query_sql = "from KnowledgeDocument where Parent=:parent and (";
                    // The flag selects the filter inside the parentheses. Flags 1 and 4 both test
                    // IsAccept, 2 and 3 keep accepted documents used within, or longer ago than,
                    // range days, and 5 and 6 test ToBeAudit and IsRepealed. All of them use the
                    // same isaccept parameter.
                    if (flag == "1")
                        query_sql += "IsAccept=:isaccept";
                    else if (flag == "2")
                        query_sql += "IsAccept=:isaccept and DATEDIFF(day, UseTime, getdate())<=:range";
                    else if (flag == "3")
                        query_sql += "IsAccept=:isaccept and DATEDIFF(day, UseTime, getdate())>:range";
                    else if (flag == "4")
                        query_sql += "IsAccept=:isaccept";
                    else if (flag == "5")
                        query_sql += "ToBeAudit=:isaccept";
                    else if (flag == "6")
                        query_sql += "IsRepealed=:isaccept";

                    // In recursive mode, native SQL first collects the ids of every category below
                    // the given one.
                    if (isrecur.ToLower() == "true")
                    {
                        // The recursive CTE starts from the direct children of parentId and
                        // repeatedly adds the children of rows already found, so it returns all
                        // descendants but not parentId itself.
                        var doc_id_string =
                            "WITH D_RECUR(_DOC_CATE_ID) AS (\r\n  SELECT ID FROM TBL_KNOWLEDGE_DOCUMENT_CATE WHERE PARENT_ID = :parentId" +
                            "\r\nUNION ALL\r\n  SELECT ID FROM TBL_KNOWLEDGE_DOCUMENT_CATE,D_RECUR WHERE PARENT_ID=_DOC_CATE_ID\r\n)\r\nSELECT _DOC_CATE_ID FROM D_RECUR";
                        var id_arr = s.CreateSQLQuery(doc_id_string).SetParameter("parentId", tmpLong).List()
                            .Cast<object>().Select(x => Convert.ToInt64(x)).ToList();
                        // With no descendants the query is built exactly as in non-recursive mode.
                        if (id_arr.Count == 0)
                            query_sql = whereClause == null
                                ? query_sql + ") order by " + sidx + " " + sord
                                : query_sql + ") and " + whereClause.ParameterizedSql + " order by " + sidx + " " + sord;
                        else
                        {
                            // The id list becomes a literal IN list, for example ids 5 and 9 give
                            // "(5,9," and then "(5,9)" once the trailing comma is cut; the list is
                            // non-empty here, so the cut is always valid.
                            var id_string = id_arr.Aggregate("(", (current, t) => current + t + ",");
                            id_string = id_string.Substring(0, id_string.Length - 1) + ")";
                            // The query still keeps Parent=:parent from its opening clause, and
                            // the IN list is added next to it.
                            query_sql = whereClause == null
                                ? query_sql + ") and Parent in " + id_string + " order by " + sidx + " " + sord
                                : query_sql + ") and " + whereClause.ParameterizedSql + " and Parent in " + id_string +
                                  " order by " + sidx + " " + sord;
                        }
                    }
                    else
                    {
                        query_sql = whereClause == null
                            ? query_sql + ") order by " + sidx + " " + sord
                            : query_sql + ") and " + whereClause.ParameterizedSql + " order by " + sidx + " " + sord;
                    }
                    var query = s.CreateQuery(query_sql);
                    // Paging applies only when page and rows are both positive integers; otherwise
                    // the else branch returns every matching row.
                    if (page != null && int.TryParse(page, out pg) && rows != null &&
                        int.TryParse(rows, out pgsz) && pg > 0 && pgsz > 0)
                    {
                        // isaccept is true for every flag except 4, so flag 4 lists documents
                        // whose IsAccept is false.
                        query.SetParameter("isaccept", flag != "4");
                        query.SetParameter("parent", tmpLong);
                        // range is bound only when WindowsHelper.FindRangeParmas returns true for
                        // the current dict and range.
                        if (WindowsHelper.FindRangeParmas(ref dict, range))
                            query.SetParameter("range", Convert.ToInt64(range));
                        if (whereClause != null)
                        {
                            // Search values are bound by position in the order dict yields its
                            // keys, which has to match the order of the placeholders in
                            // ParameterizedSql.
                            var p = 0;
                            foreach (var key in dict.Keys)
                            {
                                query.SetParameter(p, dict[key]);
                                p++;
                            }
                        }

                        // RecordCount is the full match count, taken by listing all rows before
                        // the page limits are set.
                        var count = query.List<KnowledgeDocument>().Count;
                        query.SetMaxResults(pgsz);
                        // The offset is (page - 1) * rows; for example, page 3 with 15 rows skips
                        // 30 and returns rows 31 to 45.
                        query.SetFirstResult((pg - 1) * pgsz);
                        res.SetData("RecordCount", count);
                        res.SetData("Entity", query.List<KnowledgeDocument>());
                    }
                    else
                    {
                        // Builds a fresh query from the same HQL and binds the same parameters,
                        // but without paging limits.
                        var query1 = s.CreateQuery(query_sql);
                        query1.SetParameter("isaccept", flag != "4");
                        query1.SetParameter("parent", tmpLong);
                        if (WindowsHelper.FindRangeParmas(ref dict, range))
                            query1.SetParameter("range", Convert.ToInt64(range));
                        if (whereClause != null)
                        {
                            var p = 0;
                            foreach (var key in dict.Keys)
                            {
                                query1.SetParameter(p, dict[key]);
                                p++;
                            }
                        }

                        var count = query1.List<KnowledgeDocument>().Count;
                        res.SetData("RecordCount", count);
                        res.SetData("Entity", query1.List<KnowledgeDocument>());
                    }
                }

                // Handled is set for every property that reaches this callback, so each one is
                // written as an object. Parent gets a Name, Creator, Reviewer and Acceptor get a
                // FullName, and any other property gets an empty object.
                res.ParseValidResult<KnowledgeDocument>(null, args =>
                {
                    args.Handled = true;
                    var retJObject = new Newtonsoft.Json.Linq.JObject();
                    var entity = args.Val as KnowledgeDocument;
                    switch (args.PropName)
                    {
                        case "Parent":
                            retJObject.Add("Name", entity != null ? entity.Name : "");
                            break;
                        case "Creator":
                            retJObject.Add("FullName", entity != null ? entity.Creator.FullName : "");
                            break;
                        case "Reviewer":
                            retJObject.Add("FullName", entity != null ? entity.Reviewer.FullName : "");
                            break;
                        case "Acceptor":
                            retJObject.Add("FullName", entity != null ? entity.Acceptor.FullName : "");
                            break;
                    }
                    args.JObject.Add(args.PropName, retJObject);
                });
                // Tags each document with the knowledgeDocument event name.
                res.OnParseEntity += (sender, args) =>
                {
                    args.JObject.Add("_eventName", "knowledgeDocument");
                };
                return res;
            });
            return Json(ret, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Creates a category when id is "new" in any case; otherwise loads it by id and renames
        /// it, and can also move it under a new parent. Requires the edit-category permission.
        /// </summary>
        public ActionResult SaveFormJson()
        {
            {
                // Throws when the current member lacks the permission, so nothing below runs.
                memberShip.HasAuthorize((int)(Function.KnowledgeEditKnowledgeCategory), 0, AuthCheckBehavior.ThrowException);
                var id = Request.Params["id"] ?? "0";
                var name = Request.Params["name"] ?? "";
                var openId = Request.Params["openId"] ?? "0";
                var ParentId = Request.Params["ParentId"] ?? "0";

                var ret = SessionManager.UsingHibernateSession(s => CmHelper.DoInCmEnvir(vdf =>
                {
                    KnowledgeCategory model;
                    // The id is compared in lower case, so "New" and "NEW" also create a category.
                    var tmp = id.ToLower();

                    // A new category gets the current user as creator and updator and the current
                    // time as creation time.
                    if(tmp == "new")
                    {
                        model = new KnowledgeCategory();
                        model.Creator = CurrentUser;
                        model.Updator = CurrentUser;
                        model.CrtTime = DateTime.Now;
                        model.Name = name;
                    }
                    else 
                    {
                        // A missing category sets HTTP 404 and returns a NotFound object without
                        // saving anything.
                        model = DataFacade.GetById<KnowledgeCategory>(id.ToString(), s);
                        if (model == null)
                        {
                            Response.StatusCode = 404;
                            return new {
                                                Success = false,
                                                ErrorMsg = "Not found entity by id=" + id,
                                                Action = "NotFound",
                                            };
                        }
                    }

                    // name defaults to an empty string, so it is never null here, and a request
                    // without a name sets Name to "".
                    if (name != null)
                    {
                        model.Name = name;
                    }
                    
                    long long1;
                    // Re-parenting runs only for an existing category with openId "open" and a
                    // numeric ParentId. In every other case, including every new category, Parent
                    // is set to null and the category is saved as a top-level one.
                    if(tmp != "new" && openId == "open" && ParentId != null && long.TryParse(ParentId,out long1))
                    {
                        var parentOld = new KnowledgeCategory();
                        parentOld = DataFacade.GetById<KnowledgeCategory>(model.Id, s);
                        var parentChild = DataFacade.GetById<KnowledgeCategory>(long1, s);
                        // Walks up the chain of ancestors from the requested parent, changing
                        // Parent values on the loaded entities as it goes.
                        while(parentChild != null)
                        {
                            // Reaching the edited category means the requested parent lies below
                            // it, and the walk stops.
                            if(parentChild.Id == parentOld.Id)
                                break;
                            // At the top of the chain, or at a parent with an Id below 1, the top
                            // ancestor's Parent is set to the edited category and the walk ends.
                            if(parentChild.Parent == null)
                            {
                                parentChild.Parent = parentOld;
                                break;
                            }
                            if(parentChild.Parent.Id < 1)
                            {
                                parentChild.Parent = parentOld;
                                break;
                            }
                            
                            // The next ancestor is replaced by a new object carrying only its Id.
                            // When that Id equals the edited category's current parent, the new
                            // object's Parent is the edited category reloaded.
                            var parentTmp = new KnowledgeCategory();
                            parentTmp.Id = parentChild.Parent.Id;
                            
                            if(parentTmp.Id == parentOld.Parent.Id)
                                parentTmp.Parent = DataFacade.GetById<KnowledgeCategory>(parentOld.Id, s);

                            parentChild.Parent = parentTmp;
                            // Loads the real ancestor for the next step. For example, with 12
                            // under 10 and 10 at the top, the first step links 12 to a stub for
                            // 10, and the second step sets 10's Parent to the edited category.
                            parentChild = DataFacade.GetById<KnowledgeCategory>(parentChild.Parent.Id, s);
                        }
                        
                        // Choosing the category as its own parent leaves model.Parent unchanged;
                        // any other id loads and assigns that category.
                        if(parentOld.Id != long1)
                            model.Parent = DataFacade.GetById<KnowledgeCategory>(long1, s);
                    }
                    else
                        model.Parent = null;

                    // Writes the chosen parent id, or "null", to the console.
                    if(model.Parent != null)
                        Console.WriteLine(model.Parent.Id);
                    else
                        Console.WriteLine("null");

                    // A null result from DoPersistent becomes an InternalError object; otherwise
                    // the saved result is returned as is.
                    var ret0 = DataFacade.DoPersistent(model, s);
                    if(ret0 == null)
                    {
                        return new {
                                                Success = false,
                                                ErrorMsg = "返回保存后的实体失败",
                                                Action = "InternalError",
                                            };
                    }
                    else
                        return ret0;

                }));

                return Json(ret, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Soft-deletes the listed categories by setting Deleted and dispose, after checking the
        /// delete-category permission.
        /// </summary>
        public ActionResult DeleteByIds()
        {
            {
                memberShip.HasAuthorize((int)(Function.KnowledgeDeleteKnowledgeCategory), 0, AuthCheckBehavior.ThrowException);
                var ids = Request.Params["ids"] ?? "";
                var deleteIds = new List<long>();
                var ret = SessionManager.UsingHibernateSession(s =>
                {
                    SysActionResult res;
                
                    // Ids are comma-separated. TryParse leaves 0 for text that is not a number, so
                    // blank, non-numeric, zero and negative entries are all skipped.
                    var arr = ids.Split(new[] {','});
                    var idsList = new List<long>();
                    foreach (var t in arr)
                    {
                        long lng;
                        long.TryParse(t, out lng);
                        if (lng > 0)
                        {
                            idsList.Add(lng);
                            // Only ids whose category exists are collected, each once, in input
                            // order; for example, "4,abc,9,4" gives [4, 9] when both exist.
                            recursion(lng, DataFacade.GetById<KnowledgeCategory>(lng, s), deleteIds);
                        }
                    }

                    // Updates then run in reverse input order, so [4, 9] is processed as 9 then 4.
                    deleteIds.Reverse();

                    if (deleteIds.Count > 0)
                    {
                        // Loads all target categories in one query before the transaction opens.
                        var entities = s.CreateCriteria<KnowledgeCategory>()
                            .Add(NHibernate.Criterion.Restrictions.In("Id", deleteIds)).List<KnowledgeCategory>();
                        TransactionDoInSession(s, tr =>
                        {
                            foreach (var deleteId in deleteIds)
                            {
                                foreach (var entity in entities)
                                {
                                    if(entity.Id == deleteId)
                                    {
                                        // Marks each category as deleted and sets the current user
                                        // as updator; the row itself stays.
                                        entity.Deleted = true;
                                        entity.dispose = 1;
                                        entity.Updator = CurrentUser;
                                        s.Update(entity);
                                    }
                                }
                            }
                            tr.Commit();
                        });

                        // Success carries no message. When no valid id is left, the result is a
                        // FormError with Result false instead.
                        res = DataFacade.PersistentSuccess("");
                    }
                    else
                    {
                        res = new SysActionResult();
                        res.Result = false;
                        res.Message = @"没有指定更新/删除任何实体";
                        res.Code = "FormError";
                        res.SetData(@"Type", "Error");
                        res.SetData(@"Reason", @"没有指定更新/删除任何实体");
                    }

                    // DeleteCount and DeleteIds are added in both cases; on the error path they
                    // are 0 and an empty list.
                    res.SetData("DeleteCount", deleteIds.Count);
                    res.SetData("DeleteIds", deleteIds);
                    return res;
                });

                return Json(ret, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Loads a document by id and persists it again without changing any fields; a missing
        /// document gives HTTP 404 and a NotFound object.
        /// </summary>
        public ActionResult SaveFormJsonDocGird()
        {
            {
                var id = Request.Params["id"] ?? "0";
                var curr = CurrentUser;
                var ret = SessionManager.UsingHibernateSession(s => CmHelper.DoInCmEnvir(vdf =>
                {
                    KnowledgeDocument model;
                    var tmp = id.ToLower();

                    model = DataFacade.GetById<KnowledgeDocument>(id.ToString(), s);
                    if (model == null)
                    {
                        Response.StatusCode = 404;
                        return new {
                            Success = false,
                            ErrorMsg = "Not found entity by id=" + id,
                            Action = "NotFound",
                        };
                    }

                    // A null result from DoPersistent becomes an InternalError object.
                    var ret0 = DataFacade.DoPersistent(model, s);
                    if(ret0 == null)
                    {
                        return new {
                            Success = false,
                            ErrorMsg = "返回保存后的实体失败",
                            Action = "InternalError",
                        };
                    }
                    else
                        return ret0;

                }));

                return Json(ret, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Hard-deletes the listed documents in one transaction and logs the deleted ids on
        /// success.
        /// </summary>
        public ActionResult DeleteByIdsDocGird()
        {
            {
                var ids = Request.Params["ids"] ?? "";
                var curr = CurrentUser;
                var deleteIds = new List<long>();
                var ret = SessionManager.UsingHibernateSession(s =>
                {
                    // Parses the ids as in DeleteByIds, keeping only positive numbers; duplicates
                    // are not removed here.
                    var arr = ids.Split(new[] {','});
                    var idsList = new List<long>();
                    foreach (var t in arr)
                    {
                        long lng;
                        long.TryParse(t, out lng);
                        if (lng > 0)
                            idsList.Add(lng);
                    }

                    var entities = s.CreateCriteria<KnowledgeDocument>()
                        .Add(NHibernate.Criterion.Restrictions.In("Id", idsList)).List<KnowledgeDocument>();
                    TransactionDoInSession(s, tr => {
                        // Ids with no matching document are added to deleteIds first, so DeleteIds
                        // reports them alongside the documents that were actually removed.
                        foreach (var id in idsList)
                        {
                            if (!entities.Any(a => a.Id == id))
                                deleteIds.Add(id);
                        }
                        // Each loaded document is deleted with Session.Delete, and its id is
                        // appended after the unmatched ones.
                        foreach (var entity in entities)
                        {
                            s.Delete(entity);
                            deleteIds.Add(entity.Id);
                        }
                        tr.Commit();
                    });
                    var res = DataFacade.PersistentSuccess("");
                    // When nothing was loaded, the success result is replaced with a FormError
                    // result whose Result is false.
                    if(entities.Count == 0)
                    {
                        res = new SysActionResult();
                        res.Result = false;
                        res.Message = @"没有指定更新/删除任何实体";
                        res.Code = "FormError";
                        res.SetData(@"Type", "Error");
                        res.SetData(@"Reason", @"没有指定更新/删除任何实体");
                    }
                    // DeleteCount counts only documents that were deleted; for example, ids "3,8"
                    // where only 3 exists give DeleteCount 1 and DeleteIds [8, 3].
                    res.SetData("DeleteCount", entities.Count);
                    res.SetData("DeleteIds", deleteIds);
                    return res;
                });
                // The log entry is written only for a successful result and lists every id in
                // deleteIds.
                if(ret.Result == true)
                    AppendLogSuccess("删除", string.Format("{0};\r\n", string.Join(",", deleteIds))); 
                return Json(ret, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Adds id to deleteIds only when the category was found and the id is not already in the
        /// list; it adds nothing else, such as child categories.
        /// </summary>
        void recursion(long id, KnowledgeCategory entity, List<long> deleteIds)
        {
            if (entity == null)
                return;

            if (deleteIds.Any(a => a == id) == false)
                deleteIds.Add(id);
        }

    }
}
