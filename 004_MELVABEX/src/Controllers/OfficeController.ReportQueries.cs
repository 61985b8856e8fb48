/*
 * Serves JSON and file responses for office-module grids and lookups, mostly by configuring a
 * SearchProp and handing it to oService.Search. Each action sets the owner id, a numeric mode, a
 * range, range users, conditions or paging on the SearchProp. It then attaches parse callbacks
 * that get each value through ParsePropEventArgs, may write their own entries into args.JObject
 * and set args.Handled. Several actions share closure-captured id lists, the us list and
 * model.SendToList between callbacks, and some copy the Data of one search result into another
 * before returning. ToExcel instead runs an HQL query through processService and returns a
 * generated Excel or Word file, and date fields stored as millisecond counts become DateTime
 * values counted from 1970-01-01.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using Spring.Data.NHibernate;
using System.IO;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
    public partial class OfficeController : BaseController
    {
        #region 考勤
        /// <summary>
        /// 导出为EXCEL
        /// </summary>
        /// <returns></returns>
        public ActionResult ToExcel(string openType, string AProperty, string ExportType, string whereHQL)
        {
            // The query is built by plain string concatenation: this prefix, then the caller's
            // clause, then the identity's HQL. The caller's clause must therefore read correctly
            // right after "where " and right before userHql.
            string hql = "from CusServices where ";
            //限制条件
            long user = GetUserId();

            string userHql = "";
            // ToHQL is called here with "*" and mode 1, and its text is appended verbatim after
            // the caller's filter. When whereHQL is empty, that text follows "where " directly, so
            // it has to form a complete condition on its own.
            userHql = MELVABEXSessionManager.Identity().ToHQL("*", 1);

            long uid = model.LoggedUserId;

            // The rename is a plain substring replace. A filter "IsRead = 5" becomes
            // "CreateUser.Id = 5", and IsRead inside any longer name is rewritten as well.
            if (!string.IsNullOrEmpty(whereHQL))
                whereHQL = whereHQL.Replace("IsRead", "CreateUser.Id");
            // With a filter the final text is prefix + filter + userHql; without one it is prefix
            // + userHql. An empty or null whereHQL is never put into the query.
            if (!string.IsNullOrEmpty(whereHQL))
                whereHQL = hql + whereHQL + userHql;
            else
                whereHQL = hql + userHql;

            // Every CusServices row matching the combined HQL is loaded into memory before export.
            // No paging is applied on this path.
            IList<CusServices> curServers = processService.HqlSearch<CusServices>(whereHQL);

            // Both parameters are split on commas. An empty string yields one empty entry, and a
            // null openType throws on ToString before anything is exported.
            List<string> field = openType.ToString().Split(',').ToList();
            // The title list comes from AProperty and is handed to the exporter next to the field
            // list, in the order it was given.
            List<string> title = AProperty.Split(',').ToList();
            // path and filename stay empty here; the exporter fills them through its out
            // parameters.
            string path = "";
            string filename = "";
            // One exporter instance serves both the Excel and the Word branch.
            ExportExcel exc = new ExportExcel();
            // The comparison is exact and case-sensitive: "excel" and "word" are the only accepted
            // values. "Excel" or "pdf" fall through to the null return.
            if (ExportType == "excel")
            {
                // The exporter writes the file itself and reports its location and download name
                // back through path and filename.
                exc.DataToExecl(curServers, field, title, out path, out filename);
                // The exporter's path uses "|" where a Windows separator is needed, so each one
                // becomes a backslash before File reads the path from disk.
                path = path.Replace("|", "\\");
                // filename becomes the download name offered to the browser.
                return File(path, "application/x-excel", filename);
            }
            else if (ExportType == "word")
            {
                // Same flow as the Excel branch, but the Word writer is used and the file is
                // served as application/msword.
                exc.DataToWord(curServers, field, title, out path, out filename);
                // The Word path gets the same "|" to backslash conversion before it is served.
                path = path.Replace("|", "\\");
                return File(path, "application/msword", filename);
            }

            // An unknown ExportType returns a null ActionResult, which ASP.NET MVC turns into an
            // empty response.
            return null;
        }
        #endregion

        #region 根据用户id查用户登入名
        /// <summary>
        /// 根据用户id查用户登入名
        /// </summary>
        private JObject GenJson(object a)
        {
            // Builds a one-property object {"text": UserName}; a null argument gives {"text": ""}.
            JObject ps = new JObject();
            // A non-null argument is cast straight to User, so any other runtime type throws
            // InvalidCastException here.
            ps.Add("text", a != null ? ((User)a).UserName : "");
            return ps;
        }
        #endregion

        #region 根据用户id产生josn
        /// <summary>
        /// Returns {"text": Id} for any entity keyed by a long. obj is dereferenced directly, so a
        /// null argument throws NullReferenceException.
        /// </summary>
        private JObject GenJsonUid<T>(T obj) where T : Basic<long>
        {
            JObject ps = new JObject();
            ps.Add("text", obj.Id);
            return ps;
        }
        #endregion

        #region 重写解析json方法
        //解析实体、属性颁发事件
        void ParseUserGroupProp(object sender, ParsePropEventArgs args)
        {
            // A "User" property becomes a nested object with UserName, FullName, the group name
            // ("" when the user has no group) and Id. Handled is set even when the value is null
            // or not a User, and in that case nothing is written here.
            if (args.PropName.Equals("User"))
            {
                User u = args.Val as User;
                if (u != null)
                {
                    JObject js = new JObject();
                    js.Add("UserName", u.UserName);
                    js.Add("FullName", u.FullName);
                    js.Add("Group", u.Group != null ? u.Group.Name : "");
                    js.Add("Id", u.Id);
                    args.JObject.Add(args.PropName, js);
                }
                args.Handled = true;
            }
            // A "Group" property is flattened to the group's Name string. As with User, Handled is
            // set even when the value is null.
            if (args.PropName.Equals("Group"))
            {
                Group g = args.Val as Group;
                if (g != null)
                {
                    args.JObject.Add(args.PropName, g.Name);
                }
                args.Handled = true;
            }
            // For "text" properties, and only once us has been assigned, the value's text is read
            // as a user id. This branch never sets Handled, so it only adds a sibling entry.
            if (args.PropName.Equals("text"))
            {
                if (us != null)
                {
                    long tmp = 0;
                    // A value whose text is "42" parses to 42 and selects the user with Id 42.
                    // Text that is not a whole number adds nothing.
                    if (long.TryParse(args.Val.ToString(), out tmp))
                    {
                        // The lookup scans us in memory; FirstOrDefault gives null when no user
                        // has that id, and then nothing is added.
                        User uu = us.Where(e => e.Id == tmp).FirstOrDefault();
                        if (uu != null)
                        {
                            args.JObject.Add("Sex", string.Format("Stringer", uu.GenderResult == 0 ? "man" : "women"));
                        }
                    }
                }
            }
        }
        #endregion

        #region 联系人就用
        //查询负责人
        public JsonResult GetCustomerOwner()
        {
            var that = this;
            // Mode 2 with a global range. The callback attached to this prop reacts to Group and
            // User values; it fills us the first time it sees a Group, and prop1's callback reads
            // us.
            SearchProp prop = new SearchProp(model.LoggedUserId, 2);
            prop.Range = SearchRange.Global;
            List<long> uids = new List<long>();
            List<string> unames = new List<string>();
            prop.AddParse(delegate(object sender, ParsePropEventArgs args)
            {
                var m = args.Val as Group;
                if (m != null)
                {
                    // us is filled at most once per controller instance. When it is still null, an
                    // empty list is assigned first, so later Group values skip the user search.
                    if (us==null) {
                        us = new List<User> { };
                        // Each entry delivered by the user search has its FullName recorded and
                        // the entry itself appended to model.SendToList.
                        Action<UserEntry<long, Group, string, int>> action = delegate(UserEntry<long, Group, string, int> mm)
                        {
                            unames.Add(mm.FullName);
                            model.SendToList.Add(mm);
                        };

                        // The user search runs inside the scope returned by getUserContext, which
                        // is disposed as soon as the block ends.
                        using (m_sysUserService.getUserContext())
                        {
                            // The search covers the global range with the arguments 0 and 2 and
                            // the current user's id. SearchDataDELG passes each result to action.
                            MELVABEX.Service.Utils.SearchDataDELG(that.m_sysUserService.search<int1_int2_string_obj>(SearchRange.Global, 0, 2, GetUserId()), action);

                        }
                    }

                    // Every Group value, whether or not the user search just ran, contributes its
                    // Name and is added to SendToList.
                    unames.Add(m.Name);
                    model.SendToList.Add(m);
                    args.Handled = true;


                }
                // User values only record FullName here; unlike groups, they are not added to
                // SendToList.
                User m1 = args.Val as User;
                if (m1 != null)
                {
                    unames.Add(m1.FullName);
                    args.Handled = true;
                }
            });

            // prop1 is the query that actually runs below. It uses mode 1 with a global range
            // limited to the logged-in user, and clearing OrderingAll and turning paging off
            // returns every match in one unpaged, unsorted response.
            SearchProp prop1 = new SearchProp(model.LoggedUserId, 1);
            prop1.Range = SearchRange.Global;
            prop1.RangeUsers.Add(model.LoggedUserId);

            prop1.OrderingAll.Clear();
            prop1.IsPage = false;
            prop1.AddParse(delegate(object sender, ParsePropEventArgs args)
            {
                User u = args.Val as User;
                if (u != null)
                {
                    // An early return leaves Handled unset, so this callback takes no further part
                    // for that user.
                    if (uids.Contains(u.Id)) return;
                    // Once us exists, only users whose Id also appears in us are taken; when us is
                    // null, every user passes this check.
                    if (us != null && !us.Exists(e=>e.Id==u.Id)) return;
                    // The Group reference is cleared on the entity object itself before it is
                    // recorded, so the group no longer hangs off it.
                    u.Group = null;
                    // This path records UserName, while the Group callback above records FullName.
                    unames.Add(u.UserName);
                    model.SendToList.Add(u);
                    args.Handled = true;
                }
            });
            // The user search result is returned as it is; unames and uids are not part of the
            // response.
            var ret = oService.Search<User>(this, prop1);

            return ret;
        }
        //查询成员

        public JsonResult GetCustomerMember()
        {
            var that = this;
            // Mode 1, global range, limited to the logged-in user. Its callback collects the
            // StageId of every Customer value into uids.
            SearchProp prop = new SearchProp(model.LoggedUserId, 1);
            prop.Range = SearchRange.Global;
            prop.RangeUsers.Add(model.LoggedUserId);

            List<long> uids = new List<long>();
            List<string> unames = new List<string>();
            prop.AddParse(delegate(object sender, ParsePropEventArgs args)
            {
                var m = args.Val as Customer;
                if (m != null)
                {

                    // Only non-null StageIds are recorded. uids is a List, so a repeated StageId
                    // is stored again.
                    if (m.StageId != null)
                    {
                        uids.Add(m.StageId.Value);
                    }

                }


            });

            // prop1 is built with the parameterless constructor and no paging. Its callback
            // accepts users whose Id is in uids and every group, recording names and adding them
            // to SendToList.
            SearchProp prop1 = new SearchProp();
            prop1.IsPage = false;
            prop1.AddParse(delegate(object sender, ParsePropEventArgs args)
            {
                User u = args.Val as User;
                if (u != null)
                {
                    if (uids.Contains(u.Id))
                    {
                        unames.Add(u.FullName);
                        model.SendToList.Add(u);
                        args.Handled = true;
                    }

                }
                Group g = args.Val as Group;
                if (g != null)
                {
                    unames.Add(g.Name);
                    model.SendToList.Add(g);
                    args.Handled = true;
                }
            });
            //搜索顾客服务数据交给linq处理
            var ret = oService.Search<Customer>(this, prop);

            object jjret = null;
            // The second search uses mode 2 over the global range with User in Entities. Each
            // User-valued property is replaced by GenJson's {"text": UserName}.
            SearchProp prop3 = new SearchProp(model.LoggedUserId, 2);
            prop3.Range = SearchRange.Global;
            prop3.Entities.Add(typeof(User));
            prop3.AddParse(delegate(object sender, ParsePropEventArgs args1)
            {
                var a2 = args1.Val as User;
                if (a2 != null)
                {
                    args1.JObject.Add(args1.PropName, GenJson(a2));
                    args1.Handled = true;
                }


            });
            //搜索顾客服务数据交给linq处理
            jjret = oService.Search<User>(this, prop3);


            // Data from the user search overwrites Data on the customer result, so the response
            // keeps the customer result's other members but carries the user rows. Both casts
            // throw InvalidCastException if Search returns something other than
            // ExtFilteringResult.
            object retS1 = ((ExtFilteringResult)jjret).Data;
            ((ExtFilteringResult)ret).Data = retS1;
            // The patched customer result goes out without AllowGet.
            return (JsonResult)ret;
        }



        //查询转化意向度
        public JsonResult GetCustomerIntention()
        {
            var that = this;
            // Set up like GetCustomerMember, but the first callback collects the State of
            // SalesOpportunities values into uids.
            SearchProp prop = new SearchProp(model.LoggedUserId, 1);
            prop.Range = SearchRange.Global;
            prop.RangeUsers.Add(model.LoggedUserId);

            List<long> uids = new List<long>();
            List<string> unames = new List<string>();
            prop.AddParse(delegate(object sender, ParsePropEventArgs args)
            {
                var m = args.Val as SalesOpportunities;
                if (m != null)
                {

                    // Only values whose State is not null are recorded.
                    if (m.State != null)
                    {
                        uids.Add(m.State);
                    }

                }


            });

            // Unpaged prop whose callback matches users by uids and takes all groups, recording
            // names into unames and SendToList.
            SearchProp prop1 = new SearchProp();
            prop1.IsPage = false;
            prop1.AddParse(delegate(object sender, ParsePropEventArgs args)
            {
                User u = args.Val as User;
                if (u != null)
                {
                    if (uids.Contains(u.Id))
                    {
                        unames.Add(u.FullName);
                        model.SendToList.Add(u);
                        args.Handled = true;
                    }

                }
                Group g = args.Val as Group;
                if (g != null)
                {
                    unames.Add(g.Name);
                    model.SendToList.Add(g);
                    args.Handled = true;
                }
            });
            //搜索顾客服务数据交给linq处理
            var ret = oService.Search<Customer>(this, prop);

            object jjret = null;
            // Same user search as in GetCustomerMember: each User-valued property becomes {"text":
            // UserName}.
            SearchProp prop3 = new SearchProp(model.LoggedUserId, 2);
            prop3.Range = SearchRange.Global;
            prop3.Entities.Add(typeof(User));
            prop3.AddParse(delegate(object sender, ParsePropEventArgs args1)
            {
                var a2 = args1.Val as User;
                if (a2 != null)
                {
                    args1.JObject.Add(args1.PropName, GenJson(a2));
                    args1.Handled = true;
                }

            });
            //搜索顾客服务数据交给linq处理
            jjret = oService.Search<User>(this, prop3);
            // The user rows replace the Data of the first result, and that first result is what
            // the client receives.
            object retS1 = ((ExtFilteringResult)jjret).Data;
            ((ExtFilteringResult)ret).Data = retS1;
            return (JsonResult)ret;
        }
        #endregion
        #region 联系人提取
        public JsonResult GetOwnerOfContacts()
        {
            var that = this;
            // Mode 1, global range, limited to the logged-in user. The callback reacts to
            // CusServices values that have a ReceiveUser.
            SearchProp prop = new SearchProp(model.LoggedUserId, 1);
            prop.Range = SearchRange.Global;
            prop.RangeUsers.Add(model.LoggedUserId);

            List<long> uids = new List<long>();
            List<string> unames = new List<string>();
            prop.AddParse(delegate(object sender, ParsePropEventArgs args)
            {
                var m = args.Val as CusServices;
                if (m != null)
                {

                    // Services with no ReceiveUser are left unhandled. The others add their
                    // receiver id to uids, put the service itself on SendToList and are marked
                    // handled.
                    if (m.ReceiveUser != null)
                    {
                        uids.Add(m.ReceiveUser.Value);
                        model.SendToList.Add(m);
                        args.Handled = true;
                    }

                }


            });

            // Unpaged prop that matches users by uids and takes all groups, recording names and
            // adding them to SendToList.
            SearchProp prop1 = new SearchProp();
            prop1.IsPage = false;
            prop1.AddParse(delegate(object sender, ParsePropEventArgs args)
            {
                User u = args.Val as User;
                if (u != null)
                {
                    if (uids.Contains(u.Id))
                    {
                        unames.Add(u.FullName);
                        model.SendToList.Add(u);
                        args.Handled = true;
                    }

                }
                Group g = args.Val as Group;
                if (g != null)
                {
                    unames.Add(g.Name);
                    model.SendToList.Add(g);
                    args.Handled = true;
                }
            });
            //搜索顾客服务数据交给linq处理
            var ret = oService.Search<CusServices>(this, prop);

            // User search over the global range with mode 2; User-valued properties become
            // {"text": UserName}.
            SearchProp prop3 = new SearchProp(model.LoggedUserId, 2);
            prop3.Range = SearchRange.Global;
            prop3.Entities.Add(typeof(User));
            prop3.AddParse(delegate(object sender, ParsePropEventArgs args1)
            {
                var a2 = args1.Val as User;
                if (a2 != null)
                {
                    args1.JObject.Add(args1.PropName, GenJson(a2));
                    args1.Handled = true;
                }

            });
            //搜索顾客服务数据交给linq处理
            object jjret = oService.Search<User>(this, prop3);
            // Only the user rows reach the client: they are passed through ToJson with true and
            // two empty strings, and GET is allowed. The CusServices result is not part of the
            // response.
            object retS1 = ((ExtFilteringResult)jjret).Data;
            return Json(ToJson(true, "", "", retS1), JsonRequestBehavior.AllowGet);

        }
        public JsonResult GetTypesOfContacts()
        {
            var that = this;
            // Mode 1, global range, limited to the logged-in user. The callback collects the Id of
            // each CusServices Type into dids.
            SearchProp prop = new SearchProp(model.LoggedUserId, 1);
            prop.Range = SearchRange.Global;
            prop.RangeUsers.Add(model.LoggedUserId);

            List<long> dids = new List<long>();
            List<string> unames = new List<string>();
            prop.AddParse(delegate(object sender, ParsePropEventArgs args)
            {
                var m = args.Val as CusServices;
                if (m != null)
                {

                    // Services without a Type add nothing; repeated type ids are stored again.
                    if (m.Type != null)
                    {
                        dids.Add(m.Type.Id);
                    }

                }


            });

            // Unpaged prop matching DictionaryData by the collected ids (recording Data) and
            // taking all groups.
            SearchProp prop1 = new SearchProp();
            prop1.IsPage = false;
            prop1.AddParse(delegate(object sender, ParsePropEventArgs args)
            {
                DictionaryData u = args.Val as DictionaryData;
                if (u != null)
                {
                    if (dids.Contains(u.Id))
                    {
                        unames.Add(u.Data);
                        model.SendToList.Add(u);
                        args.Handled = true;
                    }

                }
                Group g = args.Val as Group;
                if (g != null)
                {
                    unames.Add(g.Name);
                    model.SendToList.Add(g);
                    args.Handled = true;
                }
            });
            //搜索顾客服务数据交给linq处理
            var ret = oService.Search<CusServices>(this, prop);

            // Json is called without AllowGet, so MVC rejects GET requests for this action with an
            // InvalidOperationException.
            return Json(ret);


        }
        public JsonResult GetContentOfContacts()
        {
            var that = this;
            // Same setup as GetTypesOfContacts, but the callback reads FollowUp values.
            SearchProp prop = new SearchProp(model.LoggedUserId, 1);
            prop.Range = SearchRange.Global;
            prop.RangeUsers.Add(model.LoggedUserId);

            List<long> dids = new List<long>();
            List<string> unames = new List<string>();
            prop.AddParse(delegate(object sender, ParsePropEventArgs args)
            {
                var m = args.Val as FollowUp;
                if (m != null)
                {

                    // Id is cast to long, and only positive ids are recorded; 0 or a negative id
                    // adds nothing.
                    if ((long)m.Id > 0)
                    {
                        dids.Add((long)m.Id);
                    }

                }


            });

            // Unpaged prop matching DictionaryData by dids and taking all groups.
            SearchProp prop1 = new SearchProp();
            prop1.IsPage = false;
            prop1.AddParse(delegate(object sender, ParsePropEventArgs args)
            {
                DictionaryData u = args.Val as DictionaryData;
                if (u != null)
                {
                    if (dids.Contains(u.Id))
                    {
                        unames.Add(u.Data);
                        model.SendToList.Add(u);
                        args.Handled = true;
                    }

                }
                Group g = args.Val as Group;
                if (g != null)
                {
                    unames.Add(g.Name);
                    model.SendToList.Add(g);
                    args.Handled = true;
                }
            });
            //搜索顾客服务数据交给linq处理
            var ret = oService.Search<CusServices>(this, prop);

            // Again no AllowGet, so only non-GET requests receive this JSON.
            return Json(ret);

        }



        public JsonResult GetCustomerSourceEmil()
        {
            // Unpaged prop built with the parameterless constructor; its callback acts only on
            // properties named "text".
            SearchProp prop2 = new SearchProp();
            prop2.IsPage = false;
            prop2.AddParse(delegate(object sender, ParsePropEventArgs args)
            {

                // Any other property name falls through without Handled being set.
                if (args.PropName.Equals("text"))
                {

                    // An Email value gives its Id, and any other value is cast to Contacts, which
                    // throws InvalidCastException for a third type. ToTextJson wraps the id, so
                    // the row gets {"text": {"text": id}}.
                    args.JObject.Add("text", ToTextJson((args.Val is Email) ? ((Email)args.Val).Id : (((Contacts)args.Val).Id)));

                    args.Handled = true;
                }


            });

            // The search runs over ConditionExpression, and its result goes out with GET allowed.
            object o = oService.Search<ConditionExpression>(this, prop2);
            return Json(o, JsonRequestBehavior.AllowGet);

        }

        /// <summary>
        /// [object] 需要向json添加的单属性
        /// </summary>
        /// <returns></returns>
        private JObject ToTextJson(object o)
        {
            // Wraps a single value as {"text": value} through a JValue, which suits primitive
            // values such as the long ids passed in from GetCustomerSourceEmil.
            JObject jm = new JObject();
            jm.Add("text", new JValue(o));

            return jm;
        }


        /// <summary>
        /// 查询客户明细
        /// </summary>
        /// <returns></returns>
        public JsonResult GetCustomerDetailedDate()
        {
            // Built with the arguments 0 and 1. Each property named "text" is answered with a JSON
            // null under "test" and marked handled; every other property keeps default handling.
            SearchProp prop = new SearchProp(0, 1);

            prop.AddParse(delegate(object sender, ParsePropEventArgs args)
            {
                if (args.PropName.Equals("text"))
                {
                    // The key written is "test", not "text". The original "text" value is not
                    // copied into the row by this callback.
                    args.JObject.Add("test", null);
                    args.Handled = true;

                }
            });
            // The Customer search result is returned with GET allowed.
            return Json(oService.Search<Customer>(this, prop), JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// 获取客户名称
        /// </summary>
        /// <returns></returns>
        public JsonResult GetCustomerName()
        {
            // Configured exactly like GetCustomerDetailedDate, so it returns the same Customer
            // search with the same "test" substitution.
            SearchProp prop = new SearchProp(0, 1);

            prop.AddParse(delegate(object sender, ParsePropEventArgs args)
            {
                if (args.PropName.Equals("text"))
                {
                    args.JObject.Add("test", null);
                    args.Handled = true;

                }
            });
            // Identical return path: the Customer search, with GET allowed.
            return Json(oService.Search<Customer>(this, prop), JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// 查询营销方案
        /// </summary>
        /// <returns></returns>
        public JsonResult GetSalesPlan()
        {
            // Mode 0 over the global range with no parse callbacks, so every SalesPlan property
            // gets the default handling.
            SearchProp pp = new SearchProp(0, 0);
            pp.Range = SearchRange.Global;
            return Json(oService.Search<SalesPlan>(this, pp), JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// 根据营销方案查询营销机会
        /// </summary>
        /// <returns></returns>
        public JsonResult GetSalesOpportunitiesBySalesPlan()
        {
            // Mode 0 without a range set. ParseUserGroupProp flattens User and Group properties
            // and adds Sex for "text" values once us is filled.
            SearchProp prop = new SearchProp(0, 0);
            prop.AddParse(ParseUserGroupProp);
            return Json(oService.Search<SalesOpportunities>(this, prop), JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// 查询商机客户名称
        /// </summary>
        /// <returns></returns>
        public JsonResult GetSaleCustomerName()
        {
            // Same configuration and handler as GetSalesOpportunitiesBySalesPlan, so both actions
            // return the same data.
            SearchProp prop = new SearchProp(0, 0);
            prop.AddParse(ParseUserGroupProp);
            return Json(oService.Search<SalesOpportunities>(this, prop), JsonRequestBehavior.AllowGet);

        }
        /// <summary>
        /// 查询商机阶段
        /// </summary>
        /// <returns></returns>
        public JsonResult GetSaleChanceStage()
        {
            // Mode 1, limited to the logged-in user, with IgnoreEntityParse set and only
            // SalesOpportunities whose State is not null.
            SearchProp prop = new SearchProp(model.LoggedUserId, 1);

            prop.IgnoreEntityParse = true;
            prop.RangeUsers.Add(model.LoggedUserId);
            // The condition casts every candidate to SalesOpportunities, so it only works while
            // this search is over that type.
            prop.AddCondition(e => ((SalesOpportunities)e).State != null);
            prop.AddParse(delegate(object sender, ParsePropEventArgs args)
            {
                SalesOpportunities u = args.Val as SalesOpportunities;
                if (u != null)
                {
                    // JSON keys come from Lang.Instance.All, so property names depend on the
                    // language table. A null State gives a JSON null value.
                    args.JObject.Add(Lang.Instance.All("PipelineNode"), u.State != null ? new JValue(u.State) : null);
                    // The text for key "Download" is used as a format string with two arguments.
                    // For State 1 these are the "Awaitexamination" text and IsBval.Value, which
                    // throws if IsBval is null; any other State uses the "Ex" text and null.
                    args.JObject.Add(Lang.Instance.All("ChanceProcess"), string.Format(Lang.Instance.All("Download"), u.State == 1 ? Lang.Instance.All("Awaitexamination") : Lang.Instance.All("Ex"), u.State == 1 ? new JValue(u.IsBval.Value) : null));


                    args.Handled = true;

                }

            });
            return Json(oService.Search<SalesOpportunities>(this, prop), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// For every "UserName" property, adds "text" holding the name m_memShipService returns for
        /// the id argument. Every row gets that same name regardless of which user it belongs to.
        /// </summary>
        public JsonResult DyGetUserById(long id) {
            // Built with the arguments 0 and 1; the search itself is not narrowed to id.
            SearchProp prop = new SearchProp(0, 1);

            prop.AddParse(delegate(object sender, ParsePropEventArgs args)
            {
                if (args.PropName.Equals("UserName"))
                {
                    args.JObject.Add("text",  this.m_memShipService.GetUserName(id));
                    
                    args.Handled = true;

                }
            });
            return Json(oService.Search<User>(this, prop), JsonRequestBehavior.AllowGet);
        
        }
        #endregion
        #region 文档
        /// <summary>
        /// 查询相关文档明细
        /// </summary>
        /// <returns></returns>
        public JsonResult GetRelevantDocumentDate()
        {
            // Same configuration as GetCustomerDetailedDate: a Customer search where each "text"
            // property becomes a null "test" entry.
            SearchProp prop = new SearchProp(0, 1);

            prop.AddParse(delegate(object sender, ParsePropEventArgs args)
            {
                if (args.PropName.Equals("text"))
                {
                    args.JObject.Add("test", null);
                    args.Handled = true;

                }
            });
            // Although grouped with documents, the search type is Customer.
            return Json(oService.Search<Customer>(this, prop), JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// 查询文档对应的类型
        /// </summary>
        /// <returns></returns>
        public JsonResult GetDocumentType()
        {
            // Same setup again: a Customer search with the "text" property replaced by a null
            // "test" entry.
            SearchProp prop = new SearchProp(0, 1);

            prop.AddParse(delegate(object sender, ParsePropEventArgs args)
            {
                if (args.PropName.Equals("text"))
                {
                    args.JObject.Add("test", null);
                    args.Handled = true;

                }
            });
            // Customer search result with GET allowed.
            return Json(oService.Search<Customer>(this, prop), JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// 查询大小
        /// </summary>
        /// <returns></returns>
        public JsonResult GetSize()
        {
            // Same Customer search with the same "text" handling as the document actions above.
            SearchProp prop = new SearchProp(0, 1);

            prop.AddParse(delegate(object sender, ParsePropEventArgs args)
            {
                if (args.PropName.Equals("text"))
                {
                    args.JObject.Add("test", null);
                    args.Handled = true;

                }
            });
            // Customer search result with GET allowed.
            return Json(oService.Search<Customer>(this, prop), JsonRequestBehavior.AllowGet);
        }
        #endregion
        #region 个人档案
        /// <summary>
        /// 查询个人档案姓名
        /// </summary>
        /// <returns></returns>
        public JsonResult GetMPPersonalArchivesName()
        {
            // Repeats the GetCustomerDetailedDate configuration; the result is the Customer search
            // with the "test" substitution.
            SearchProp prop = new SearchProp(0, 1);

            prop.AddParse(delegate(object sender, ParsePropEventArgs args)
            {
                if (args.PropName.Equals("text"))
                {
                    args.JObject.Add("test", null);
                    args.Handled = true;

                }
            });
            // Customer search returned with GET allowed.
            return Json(oService.Search<Customer>(this, prop), JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// 查询个人档案头像
        /// </summary>
        /// <returns></returns>
        public JsonResult GetMPPersonalArchivesPicture()
        {
            // Same Customer search and "text" handling as the archive-name action.
            SearchProp prop = new SearchProp(0, 1);

            prop.AddParse(delegate(object sender, ParsePropEventArgs args)
            {
                if (args.PropName.Equals("text"))
                {
                    args.JObject.Add("test", null);
                    args.Handled = true;

                }
            });
            // Customer search returned with GET allowed.
            return Json(oService.Search<Customer>(this, prop), JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// 查询个人档案年龄
        /// </summary>
        /// <returns></returns>
        public JsonResult GetMPPersonalArchivesAge()
        {
            // Same Customer search and "text" handling as the other archive actions.
            SearchProp prop = new SearchProp(0, 1);

            prop.AddParse(delegate(object sender, ParsePropEventArgs args)
            {
                if (args.PropName.Equals("text"))
                {
                    args.JObject.Add("test", null);
                    args.Handled = true;

                }
            });
            // Customer search returned with GET allowed.
            return Json(oService.Search<Customer>(this, prop), JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// 查询个人档案性别
        /// </summary>
        /// <returns></returns>
        public JsonResult GetMPPersonalArchivesSex()
        {
            // Same Customer search and "text" handling as the other archive actions.
            SearchProp prop = new SearchProp(0, 1);

            prop.AddParse(delegate(object sender, ParsePropEventArgs args)
            {
                if (args.PropName.Equals("text"))
                {
                    args.JObject.Add("test", null);
                    args.Handled = true;

                }
            });
            // Customer search returned with GET allowed.
            return Json(oService.Search<Customer>(this, prop), JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// 查询个人档案格言
        /// </summary>
        /// <returns></returns>
        public JsonResult GetMPPersonalArchivesMotto()
        {
            // Same Customer search and "text" handling as the other archive actions.
            SearchProp prop = new SearchProp(0, 1);

            prop.AddParse(delegate(object sender, ParsePropEventArgs args)
            {
                if (args.PropName.Equals("text"))
                {
                    args.JObject.Add("test", null);
                    args.Handled = true;

                }
            });
            // Customer search returned with GET allowed.
            return Json(oService.Search<Customer>(this, prop), JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// 查询个人档案工作年份
        /// </summary>
        /// <returns></returns>
        public JsonResult GetMPPersonalArchivesWorkingYear()
        {
            // Same Customer search and "text" handling as the other archive actions.
            SearchProp prop = new SearchProp(0, 1);

            prop.AddParse(delegate(object sender, ParsePropEventArgs args)
            {
                if (args.PropName.Equals("text"))
                {
                    args.JObject.Add("test", null);
                    args.Handled = true;

                }
            });
            // Customer search returned with GET allowed.
            return Json(oService.Search<Customer>(this, prop), JsonRequestBehavior.AllowGet);
        }
        #endregion
        #region 最近浏览
        /// <summary>
        /// 查询最近浏览
        /// </summary>
        /// <returns></returns>
        public JsonResult GetMRecentlyViewResult()
        {
            var that = this;
            // filterperson selects the time window. It is compared with the texts
            // Lang.Instance.All returns for "recent", "today" and "week", so the client must send
            // the text for the active language.
            string filterperson = GetQueryString("filterperson");
            string openType = GetQueryString("openType");
            // Mode 1, global range, limited to the logged-in user, with ControlResult cleared and
            // default ordering removed. All three branches share this prop and only add to it.
            SearchProp prop = new SearchProp(model.LoggedUserId, 1);

            prop.Range = SearchRange.Global;
            prop.RangeUsers.Add(model.LoggedUserId);
            prop.ControlResult = null;
            prop.Ordering.Clear();


            if (filterperson == Lang.Instance.All("recent"))
            {
                // The "recent" branch accepts every record through CustomerDataConditionCallback,
                // so there is no date limit.
                prop.CustomerDataConditionCallback = e => true;
                prop.AddParse(delegate(object sender, ParsePropEventArgs args)
                {
                    LogBrowse lb = args.Val as LogBrowse;
                    if (lb != null)
                    {
                        long tmp = 0;
                        // A null UpdateDate becomes DateTime.MinValue. If the text form of
                        // UpdateDate parses as a long, it is read as milliseconds after 1970-01-01
                        // 00:00 instead; for example 86,400,000 gives exactly one day later.
                        DateTime dt = lb.UpdateDate ?? default(DateTime);
                        if (long.TryParse(lb.UpdateDate.ToString(), out tmp))
                        {
                            dt = new DateTime(1970, 1, 1, 0, 0, 0).AddMilliseconds(tmp);
                        }

                        // The date is written with the format string Lang.Instance.All returns for
                        // "YMDHM", so the layout follows the language table.
                        args.JObject.Add("UpdateDate", dt.ToString(Lang.Instance.All("YMDHM")));
                        // UpdateBy is reduced to {"text": user id}. GenJsonUid reads Id directly,
                        // so a log row without UpdateBy throws here.
                        args.JObject.Add("UpdateBy", GenJsonUid<User>(lb.UpdateBy));
                        args.Handled = true;


                    }
                });
                // Unpaged prop whose callback would copy DictionaryData.Data into "RemarkName";
                // only prop is passed to the search below.
                SearchProp prop1 = new SearchProp();
                prop1.IsPage = false;
                prop1.AddParse(delegate(object sender, ParsePropEventArgs args)
                {
                    DictionaryData u = args.Val as DictionaryData;
                    if (u != null)
                    {

                        args.JObject.Add("RemarkName", u.Data);
                        args.Handled = true;


                    }

                });

                //搜索顾客服务数据交给linq处理
                var ret1 = oService.Search<LogBrowse>(this, prop);
                // A page-view entry is logged with prop.Id turned into a string after the search
                // has run.
                LogActionHelper<SearchDataAction>.AddLog(SearchDataAction.pv, prop.Id + "");
                // The search result is cast to JsonResult and returned; with no AllowGet set here,
                // the result's own settings apply.
                return (JsonResult)ret1;

            }
            else if (filterperson == Lang.Instance.All("today"))
            {
                // Midnight of the current local day. Only rows with UpdateDate at or after it
                // pass, and a null UpdateDate fails the comparison.
                DateTime dt = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
                // The lambda captures dt, so the cutoff is fixed when the branch starts, not when
                // the query runs.
                prop.AddCondition(e => ((LogBrowse)e).UpdateDate >= dt);
                prop.AddParse(delegate(object sender, ParsePropEventArgs args)
                {
                    LogBrowse lb = args.Val as LogBrowse;
                    if (lb != null)
                    {
                        long tmp = 0;
                        // Same conversion as the "recent" branch: the value is used as is, or read
                        // as epoch milliseconds when its text is a whole number.
                        DateTime tdt = lb.UpdateDate ?? default(DateTime);
                        if (long.TryParse(((LogBrowse)lb).UpdateDate.ToString(), out tmp))
                        {
                            tdt = new DateTime(1970, 1, 1, 0, 0, 0).AddMilliseconds(tmp);
                        }

                        // Formatted with the "YMDHM" text from the language table, like the other
                        // branches.
                        args.JObject.Add("UpdateDate", tdt.ToString(Lang.Instance.All("YMDHM")));
                        // UpdateBy becomes {"text": id}, and a null UpdateBy throws here as well.
                        args.JObject.Add("UpdateBy", GenJsonUid<User>(((LogBrowse)lb).UpdateBy));
                        args.Handled = true;


                    }
                });

                // Unpaged DictionaryData prop producing "RemarkName", built the same way as in the
                // "recent" branch.
                SearchProp prop1 = new SearchProp();
                prop1.IsPage = false;
                prop1.AddParse(delegate(object sender, ParsePropEventArgs args)
                {
                    DictionaryData u = args.Val as DictionaryData;
                    if (u != null)
                    {

                        args.JObject.Add("RemarkName", u.Data);
                        args.Handled = true;


                    }

                });
                //搜索顾客服务数据交给linq处理
                var ret2 = oService.Search<LogBrowse>(this, prop);
                // Logged as a page view under prop.Id, after the search.
                LogActionHelper<SearchDataAction>.AddLog(SearchDataAction.pv, prop.Id + "");

                return (JsonResult)ret2;

            }
            else if (filterperson == Lang.Instance.All("week"))
            {
                // DateTime.Today minus seven days: a request made on any afternoon covers the rest
                // of that day plus the seven full days before it.
                DateTime dt = DateTime.Today.AddDays(-7);
                // Same comparison as the "today" branch, with the earlier captured cutoff.
                prop.AddCondition(e => ((LogBrowse)e).UpdateDate >= dt);
                prop.AddParse(delegate(object sender, ParsePropEventArgs args)
                {
                    LogBrowse lb = args.Val as LogBrowse;

                    if (lb != null)
                    {
                        long tmp = 0;
                        // Same null and epoch-millisecond handling of UpdateDate as the other two
                        // branches.
                        DateTime tdt = lb.UpdateDate ?? default(DateTime);
                        if (long.TryParse(((LogBrowse)lb).UpdateDate.ToString(), out tmp))
                        {
                            tdt = new DateTime(1970, 1, 1, 0, 0, 0).AddMilliseconds(tmp);
                        }

                        // Written with the "YMDHM" format text.
                        args.JObject.Add("UpdateDate", tdt.ToString(Lang.Instance.All("YMDHM")));
                        // UpdateBy is reduced to its id; a missing UpdateBy throws.
                        args.JObject.Add("UpdateBy", GenJsonUid<User>(((LogBrowse)lb).UpdateBy));
                        args.Handled = true;


                    }
                });

                // Unpaged DictionaryData prop, the same as in the other branches.
                SearchProp prop1 = new SearchProp();
                prop1.IsPage = false;
                prop1.AddParse(delegate(object sender, ParsePropEventArgs args)
                {
                    DictionaryData u = args.Val as DictionaryData;
                    if (u != null)
                    {

                        args.JObject.Add("RemarkName", u.Data);
                        args.Handled = true;


                    }

                });
                //搜索顾客服务数据交给linq处理
                var ret2 = oService.Search<LogBrowse>(this, prop);
                // Page-view log entry keyed by prop.Id.
                LogActionHelper<SearchDataAction>.AddLog(SearchDataAction.pv, prop.Id + "");

                return (JsonResult)ret2;

            }
            // Any other filterperson, including a missing one, returns null, which MVC sends as an
            // empty response.
            return null;
        }
        #endregion

        #region 文档管理
        /// <summary>
        /// 文档管理--数据查询
        /// </summary>
        /// <returns></returns>
        public JsonResult DocumentManagement()
        {
            string state = GetQueryString("state");
            // Exactly "DocumentaryManage" selects the first branch; any other value, including a
            // missing one, takes the WebCatalog branch.
            if (state == "DocumentaryManage")
            {
                // Mode 1 with a local range, limited to the logged-in user. Its callback collects
                // DocumentaryEmployee ids from DocumentaryOffer values, but the search it is
                // passed to runs over User.
                SearchProp prop = new SearchProp(model.LoggedUserId, 1);
                prop.Range = SearchRange.Local;
                prop.RangeUsers.Add(model.LoggedUserId);

                List<long> uids = new List<long>();
                List<long> dids = new List<long>();
                List<User> users = new List<User>();
                prop.AddParse(delegate(object sender, ParsePropEventArgs args)
                {
                    var m = args.Val as DocumentaryOffer;
                    if (m != null)
                    {
                        // Offers without a DocumentaryEmployee add nothing.
                        if (m.DocumentaryEmployee != null)
                        {
                            uids.Add(m.DocumentaryEmployee.Value);
                        }

                    }
                });
                // Unpaged prop whose callback would add matching users to users and their ids to
                // uids again.
                SearchProp prop1 = new SearchProp();
                prop1.IsPage = false;
                prop1.AddParse(delegate(object sender, ParsePropEventArgs args)
                {
                    User u = args.Val as User;
                    if (u != null)
                    {
                        if (uids.Contains(u.Id))
                        {
                            users.Add(u);
                            uids.Add(u.Id);
                        }

                    }
                });

                // The User search result held in ret is what this branch finally returns.
                ExtFilteringResult ret = oService.Search<User>(this, prop);


                //添加操作记录
                LogActionHelper<SearchDataAction>.AddLog(SearchDataAction.queryDocument, prop.Id);
                //联系人提取
                var that = this;
                // Mode 1, global range, limited to the logged-in user. Its callback appends
                // DocumentaryEmployee ids to the same uids list used above.
                SearchProp prop2 = new SearchProp(model.LoggedUserId, 1);
                prop2.Range = SearchRange.Global;
                prop2.RangeUsers.Add(model.LoggedUserId);

                List<string> unames = new List<string>();
                prop2.AddParse(delegate(object sender, ParsePropEventArgs args)
                {
                    var m = args.Val as DocumentaryOffer;
                    if (m != null)
                    {

                        if (m.DocumentaryEmployee != null)
                        {
                            uids.Add(m.DocumentaryEmployee.Value);
                        }

                    }


                });

                // Unpaged prop whose callback ignores User values and, for any other value,
                // appends full-name entries to ret.
                SearchProp prop3 = new SearchProp();
                prop3.IsPage = false;
                prop3.AddParse(delegate(object sender, ParsePropEventArgs args)
                {
                    User u = args.Val as User;
                    if (u != null)
                    {
                    }
                    else
                    {
                        // newCdContactsdocValueList1 is the same object as ret, so entries added
                        // below change the result this branch returns.
                        ExtFilteringResult newCdContactsdocValueList1 = ret;
                        object retdate = newCdContactsdocValueList1.Data;
                        //为personnel添加全名
                        string propertyName = "FullName";

                        // A null Data adds nothing.
                        if (retdate != null)
                        {
                            short i = 0;
                            foreach (var list in ((System.Collections.IEnumerable)retdate))
                            {

                                // Reads CreateUser, then its FullName, by reflection on each row;
                                // a row without either gives an empty FullName.
                                var fullname = ClassHelper.GetPropertyValue(ClassHelper.GetPropertyValue(list, "CreateUser"), propertyName);

                                JObject js = new JObject();
                                js.Add("FullName", new JValue(fullname == null ? "" : fullname.ToString()));
                                // Entries are keyed by row position as text: three rows add "0",
                                // "1" and "2", each holding {"FullName": ...}.
                                ret.Add(i + "", js);
                                i++;
                            }
                        }

                    }


                });
                //搜索顾客服务数据交给linq处理
                oService.Search<DocumentaryOffer>(this, prop2);
                //添加操作记录
                LogActionHelper<SearchDataAction>.AddLog(SearchDataAction.queryDocument, prop2.Id);
                // Returns the User search result with GET allowed.
                return Json(ret, JsonRequestBehavior.AllowGet);
            }

            else
            {

                // Mode 1 with a local range, limited to the id from GetUserId(). The callback
                // rewrites WebCatalog values into localized keys.
                SearchProp prop = new SearchProp(model.LoggedUserId, 1);
                prop.Range = SearchRange.Local;
                prop.RangeUsers.Add(GetUserId());

                List<long> uids = new List<long>();
                List<long> dids = new List<long>();
                List<User> users = new List<User>();
                prop.AddParse(delegate(object sender, ParsePropEventArgs args)
                {
                    var m = args.Val as WebCatalog;
                    if (m != null)
                    {
                        // Each of the five fields below is written only when it is non-null, and
                        // any one of them marks the value handled.
                        if (m.CreateUser != null)
                        {

                            JObject js = new JObject();
                            // A null FullName becomes "". The nested object is stored under the
                            // text Lang.Instance.All returns for "CreateUser".
                            js.Add("CreateUser", m.CreateUser.FullName != null ? (JToken)m.CreateUser.FullName : "");
                            args.Handled = true;
                            // Assigning through the indexer replaces an existing property of that
                            // name, where JObject.Add would throw on a duplicate key.
                            args.JObject[Lang.Instance.All("CreateUser")] = js;
                        }
                        if (m.UpdateUser != null)
                        {
                            JObject js = new JObject();
                            // The updater's name is stored under "UpdateUserName" inside an object
                            // keyed by the "UpdateUser" text.
                            js.Add("UpdateUserName", m.UpdateUser.FullName != null ? (JToken)m.UpdateUser.FullName : "");
                            args.Handled = true;
                            args.JObject[Lang.Instance.All("UpdateUser")] = js;
                        }
                        if (m.DownloadCount != null)
                        {
                            JObject js = new JObject();
                            // Inside the enclosing check DownloadCount is never null, so the count
                            // itself is always what gets stored.
                            js.Add("DownloadCount", m.DownloadCount != null ? (JToken)m.DownloadCount : "");
                            args.Handled = true;
                            args.JObject[Lang.Instance.All("DownloadCount")] = js;
                        }
                        if (m.Age != null)
                        {
                            JObject js = new JObject();
                            // Age is written under the "Age" text in the same nested-object form
                            // as the fields above.
                            js.Add("Age", m.Age != null ? m.Age : "");
                            args.Handled = true;
                            args.JObject[Lang.Instance.All("Age")] = js;
                        }
                        if (m.Size != null)
                        {
                            JObject js = new JObject();
                            // Size follows the same nested-object pattern under the "Size" text.
                            js.Add("Size", m.Size != null ? m.Size : "");
                            args.Handled = true;
                            args.JObject[Lang.Instance.All("Size")] = js;
                        }

                    }
                });
                // Unpaged prop whose callback would replace "CreateUser" with the UserName of
                // users whose Id is in uids.
                SearchProp prop1 = new SearchProp();
                prop1.IsPage = false;
                prop1.AddParse(delegate(object sender, ParsePropEventArgs args)
                {
                    User u = args.Val as User;
                    if (u != null)
                    {
                        if (uids.Contains(u.Id))
                        {
                            JObject js = new JObject();
                            users.Add(u);
                            uids.Add(u.Id);
                            js.Add("CreateUser", u != null ? (JToken)u.UserName : "");
                            args.Handled = true;
                            args.JObject[Lang.Instance.All("CreateUser")] = js;
                        }

                    }
                });

                // As in the first branch, the value returned to the client comes from a User
                // search run with the WebCatalog-aware prop.
                ExtFilteringResult ret = oService.Search<User>(this, prop);

                //添加操作记录
                LogActionHelper<SearchDataAction>.AddLog(SearchDataAction.queryDocument, prop.Id);
                //联系人提取

                SearchProp prop2 = new SearchProp(model.LoggedUserId, 1);
                // Mode 1, global range, limited to the logged-in user. Its callback records the
                // creator ids of WebCatalog values and puts the catalog on SendToList.
                prop2.Range = SearchRange.Global;
                prop2.RangeUsers.Add(model.LoggedUserId);

                List<string> unames = new List<string>();
                prop2.AddParse(delegate(object sender, ParsePropEventArgs args)
                {
                    var m = args.Val as WebCatalog;
                    if (m != null)
                    {

                        // Catalog entries without a CreateUser are left unhandled.
                        if (m.CreateUser != null)
                        {
                            uids.Add(m.CreateUser.Id);
                            model.SendToList.Add(m);
                            args.Handled = true;
                        }

                    }


                });

                // Unpaged prop that would record FullName and add users found in uids to
                // SendToList.
                SearchProp prop3 = new SearchProp();
                prop3.IsPage = false;
                prop3.AddParse(delegate(object sender, ParsePropEventArgs args)
                {
                    User u = args.Val as User;
                    if (u != null)
                    {
                        if (uids.Contains(u.Id))
                        {

                            unames.Add(u.FullName);
                            model.SendToList.Add(u);
                            args.Handled = true;
                        }

                    }

                });
                //搜索顾客服务数据交给linq处理
                oService.Search<WebCatalog>(this, prop2);
                //添加操作记录
                LogActionHelper<SearchDataAction>.AddLog(SearchDataAction.queryDocument, prop.Id);
                // Returns the User search result with GET allowed.
                return Json(ret, JsonRequestBehavior.AllowGet);
            }
        }
        #endregion

        #region 个人档案----基本信息
        public JsonResult GetBasicInformationOfPersonalDocuments()
        {
            // Parameterless SearchProp with IgnoreEntityParse set, so the callback below supplies
            // the fields written for each User.
            SearchProp prop = new SearchProp();
            prop.IgnoreEntityParse = true;
            // The condition reads model.LoggedUserId when it is evaluated, so only the signed-in
            // user's own record matches.
            prop.AddCondition(e => ((User)e).Id == model.LoggedUserId);
            prop.AddParse(delegate(object sender, ParsePropEventArgs args)
            {
                User m = args.Val as User;
                if (m != null)
                {
                    // Each key comes from Lang.Instance.All. Null strings are written as "", so
                    // clients see a present but empty field.
                    args.JObject.Add(Lang.Instance.All("Email"), m.Email != null ? (JToken)m.Email : "");
                    args.JObject.Add(Lang.Instance.All("Motto"), m.Motto != null ? (JToken)m.Motto : "");
                    // GenderResult is the exception: when it is null, the Sex entry is a JSON null
                    // rather than "".
                    args.JObject.Add(Lang.Instance.All("Sex"), (m.GenderResult != null) ? new JValue(m.GenderResult) : null);
                    args.JObject.Add(Lang.Instance.All("MobilePhoneNumber"), m.Mobile != null ? m.Mobile : "");
                    args.JObject.Add(Lang.Instance.All("Fmobile1"), m.Phone != null ? (JToken)m.Phone : "");
                    args.JObject.Add(Lang.Instance.All("JobPosition"), m.PositionName != null ? (JToken)m.PositionName : "");
                    args.JObject.Add(Lang.Instance.All("Fax"), m.Fax != null ? (JToken)m.Fax : "");
                    args.JObject.Add(Lang.Instance.All("RemoteAddress"), m.RemoteAddress != null ? (JToken)m.RemoteAddress : "");
                    args.JObject.Add(Lang.Instance.All("Address"), m.Address != null ? m.Address : "");
                    args.JObject.Add(Lang.Instance.All("PhysicalAddress"), m.PhysicalAddress != null ? m.PhysicalAddress : "");
                    args.JObject.Add(Lang.Instance.All("LiveDistrict"), m.AreaName != null ? m.AreaName : "");
                    args.JObject.Add(Lang.Instance.All("PlaceOfOrigin"), m.OrgAreaName != null ? m.OrgAreaName : "");
                    args.JObject.Add(Lang.Instance.All("PreFee"), m.FName != "" ? (JToken)m.FName : "");
                    args.JObject.Add(Lang.Instance.All("PostalAddress"), m.MaillAddress != null ? (JToken)m.MaillAddress : "");
                    args.JObject.Add(Lang.Instance.All("RegularMail"), m.BackupsMail != null ? (JToken)m.BackupsMail : "");
                    args.JObject.Add(Lang.Instance.All("Remark"), m.Remarks != null ? (JToken)m.Remarks : "");
                    args.JObject.Add(Lang.Instance.All("EnclosurePath"), m.AttPath != null ? (JToken)m.AttPath : "");
                    // Handled is set only for User values; anything else keeps default handling.
                    args.Handled = true;
                }

            });
            // No AllowGet is given, so MVC refuses GET requests for this JSON.
            return Json(oService.Search<User>(this, prop));
        }
        #endregion

        #region 日程管理
        /// <summary>
        /// 查询状态
        /// </summary>
        /// <returns></returns>
        public JsonResult GetState()
        {
            DictionaryData dictionaryData = DictionaryData.Instance;
            // Loads the dictionary entries whose type name is "state". The first entry's
            // DictionaryId then picks the dictionary to list.
            List<DictionaryData> dictdatalist = dictionaryData.FindDataByTypeName("state");

            SearchProp prop = new SearchProp();
            // With IgnoreEntityParse, no paging and a global range, all entries of that dictionary
            // come back in one response.
            prop.IgnoreEntityParse = true;
            prop.IsPage = false;
            prop.Range = SearchRange.Global;
            // The Count check guards the [0] access; with no "state" entries, ControlResult is
            // cleared instead and no condition is added.
            if (dictdatalist.Count > 0)
            {
                // The condition closes over dictdatalist and compares each candidate's
                // DictionaryId with the first entry's.
                prop.AddCondition(e => ((DictionaryData)e).DictionaryId == dictdatalist[0].DictionaryId);
                prop.AddParse(delegate(object sender, ParsePropEventArgs args)
                {
                    DictionaryData d = args.Val as DictionaryData;
                    if (d != null)
                    {
                        // Only Data is added, under "DictionaryData"; a null Data becomes "".
                        args.JObject.Add("DictionaryData", d.Data != null ? (JToken)d.Data : "");
                        args.Handled = true;
                    }
                });
            }
            else
            {
                prop.ControlResult = null;
            }
            // The DictionaryData search result is returned with GET allowed.
            return Json(oService.Search<DictionaryData>(this, prop), JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// 查询日程安排
        /// </summary>
        /// <returns></returns>
        public JsonResult GetArrange()
        {
            // Only Arrange rows with State=1 are wanted. ToHQL rewrites this text with mode 1
            // before it becomes WhereHql.
            string hql = "from Arrange where State=1 ";

            hql = MELVABEXSessionManager.Identity().ToHQL(hql, 1);

            // Mode 1 with a global range, limited to the logged-in user, using the HQL built
            // above.
            SearchProp prop = new SearchProp(model.LoggedUserId, 1);
            prop.WhereHql = hql;
            var that = this;
            prop.RangeUsers.Add(model.LoggedUserId);
            prop.Range = SearchRange.Global;
            // The "state" dictionary entries are loaded once and reused for every row's TimeType
            // lookup.
            List<DictionaryData> dictdatalist = DictionaryData.Instance.FindDataByTypeName("state");
            prop.AddParse(delegate(object sender, ParsePropEventArgs args)
            {
                Arrange a = args.Val as Arrange;
                if (a != null)
                {
                    long tmp = 0;

                    // BeginDate and EndDate are written only when their text parses as a long,
                    // read as milliseconds after 1970-01-01 and formatted with the "YMD" text. A
                    // value that does not parse leaves the key out of the object.
                    if (long.TryParse(((Arrange)a).BeginDate.ToString(), out tmp))
                    {
                        args.JObject.Add("BeginDate", new DateTime(1970, 1, 1, 0, 0, 0).AddMilliseconds(tmp).ToString(Lang.Instance.All("YMD")));
                    }
                    if (long.TryParse(((Arrange)a).EndDate.ToString(), out tmp))
                    {
                        args.JObject.Add("EndDate", new DateTime(1970, 1, 1, 0, 0, 0).AddMilliseconds(tmp).ToString(Lang.Instance.All("YMD")));
                    }



                    // Each Arrange with an owner costs one processService lookup; an owner that
                    // cannot be found adds nothing.
                    if (a.OwnerId != null)
                    {
                        var eo = processService.SearchById<User>(a.OwnerId.Value);
                        if (eo != null)
                        {
                            args.JObject.Add("OwnerId", GenJson(eo));
                        }
                    }
                    if (((Arrange)a).TimeType != null)
                    {
                        // TimeType is compared with the Id of every loaded state entry, and each
                        // match writes "TimeType" through GenJson.
                        foreach (var d in dictdatalist)
                        {

                            if (((Arrange)a).TimeType == d.Id)
                            {
                                args.JObject.Add("TimeType", GenJson(d));
                            }
                        }
                    }



                    // Every Arrange value is marked handled, whichever fields were added.
                    args.Handled = true;
                }
            });
            // The Arrange search result is returned with GET allowed.
            var ret = this.oService.Search<Arrange>(this, prop);

            return Json(ret, JsonRequestBehavior.AllowGet);
        }


        #region 活动相关
        public JsonResult GetCampaign()
        {
            // Mode 1, global range, limited to the logged-in user, and only campaigns whose have
            // flag is true.
            SearchProp prop = new SearchProp(model.LoggedUserId, 1);
            prop.Range = SearchRange.Global;
            // State dictionary entries are loaded once and used to label each campaign's State.
            List<DictionaryData> dictdatalist = DictionaryData.Instance.FindDataByTypeName("state");
            prop.RangeUsers.Add(model.LoggedUserId);
            prop.AddCondition(e => ((Campaign)e).have == true);
            prop.AddParse(delegate(object sender, ParsePropEventArgs args)
            {
                Campaign ca = args.Val as Campaign;
                if (ca != null)
                {
                    long tmp = 0;
                    // dt starts as DateTime.MinValue and is only overwritten when a date's text
                    // parses as epoch milliseconds, so a date that does not parse keeps dt's
                    // current value.
                    DateTime dt = default(DateTime);
                    if (long.TryParse(((Campaign)ca).BeginDate.ToString(), out tmp))
                    {
                        dt = new DateTime(1970, 1, 1, 0, 0, 0).AddMilliseconds(tmp);
                    }
                    // BeginDate is always written, formatted with the "YMD" text.
                    args.JObject.Add("BeginDate", dt.ToString(Lang.Instance.All("YMD")));
                    if (long.TryParse(((Campaign)ca).EndDate.ToString(), out tmp))
                    {
                        dt = new DateTime(1970, 1, 1, 0, 0, 0).AddMilliseconds(tmp);
                    }
                    // EndDate is formatted from dt after the second parse attempt.
                    args.JObject.Add("EndDate", dt.ToString(Lang.Instance.All("YMD")));

                    // Each state entry whose Id equals the campaign's State writes "State" through
                    // GenJson.
                    foreach (var d in dictdatalist)
                    {

                        if (((Campaign)ca).State == d.Id)
                        {
                            args.JObject.Add("State", GenJson(d));
                        }


                    }

                    args.Handled = true;

                }
            });

            // The main result: campaigns with their dates and state rewritten by the callback
            // above.
            var ret = this.oService.Search<Campaign>(this, prop);



            // Unpaged prop adding "UserName" for User values; it drives the second search used to
            // build the id-to-name map.
            SearchProp prop1 = new SearchProp();
            prop1.IsPage = false;
            prop1.AddParse(delegate(object sender, ParsePropEventArgs args)
            {
                User u = args.Val as User;
                if (u != null)
                {

                    args.JObject.Add("UserName", u.UserName);
                    args.Handled = true;


                }
            });

            // A second Campaign search without owner restriction; its Data is read only to build
            // dic.
            var ret1 = this.oService.Search<Campaign>(this, prop1);
            ExtFilteringResult newArrangeValueList1 = ret;
            var retlist = newArrangeValueList1.Data;
            Dictionary<long, string> dic = new Dictionary<long, string>();
            // For each row, the properties named as User.Id and User.UserName are read by
            // reflection. On a repeated id, the later row's name wins.
            foreach (var list in ((System.Collections.IEnumerable)ret1.Data))
            {
                long i = (long)ClassHelper.GetPropertyValue(list, NameHelper<User>.Name(e => e.Id));
                string name = (string)ClassHelper.GetPropertyValue(list, NameHelper<User>.Name(e => e.UserName));
                dic[i] = name;
            }
            //为personnel添加全名
            string propertyName = "UserName";
            int index = 0;

            if (retlist != null)
            {

                // iii follows the position of each row in retlist, matching the keys "0", "1", ...
                // used in ret.Data.
                int iii = 0;
                foreach (var list in ((System.Collections.IEnumerable)retlist))
                {
                    var createusername = ClassHelper.GetPropertyValue(list, "CreateUser");
                    // The creator's Id is unboxed as long, so it must be stored as a long.
                    long userid = (long)ClassHelper.GetPropertyValue(createusername, "Id");
                    // For example, if row "2" was created by user 7 and dic holds 7, the UserName
                    // inside row "2"'s CreateUser token is replaced with dic[7]. Creators not in
                    // dic keep their original token.
                    if (dic.ContainsKey(userid))
                    {
                        ((JToken)ret.Data[iii + ""]).SelectToken(NameHelper<Campaign>.Name(e => e.CreateUser)).FirstOrDefault().Last.Parent["UserName"] = JToken.FromObject(dic[userid]);

                    }
                    iii++;
                }
            }
            // Returns the patched campaign result with GET allowed.
            return Json(ret, JsonRequestBehavior.AllowGet);
        }


        #endregion
        #endregion

        #region 收件箱os
        public JsonResult GeMailLog()
        {
            // The sender state is what selects the SendedBox records used in the filter below.
            const PersonState state = PersonState.sender;
            SearchProp prop = new SearchProp(model.LoggedUserId, 1);
            prop.Range = SearchRange.Global;

            // Records carrying a delete flag are included in this search.
            prop.QueryArea = QueryArea.IncludeDelFlagArea;

            List<long> mids;

            // b is read once from the "inboxOrSent" key. It is null when no value is given and
            // otherwise treated as a bool.
            var b = prop.Unknown<long, bool>("inboxOrSent");


            // ExtraFilter runs when the query is applied and receives the email query to narrow.
            prop.ExtraFilter = delegate(IQueryable data)
            {

                // Looks up the current user's SendedBox records for the sender state.
                SysActionResult sar = this.oService.SearchUEmail<SendedBox>(this, SearchTarget.User, state);

                // Collects the EFromUser ids of records that have one. When the search is empty,
                // the list holds only -100, so only an Email with that id would be excluded.
                List<long> emails = sar.Count > 0 ? ((IQueryable)sar.Data).Cast<SendedBox>().Where(t=>t.EFromUser!=null).Select(t => t.EFromUser.Id).ToList() : new List<long>() { -100L };


                // Keeps only emails whose Id is not in the collected list.
                return data.Cast<Email>().Where(t => !(emails.Contains(t.Id)));
            };
            prop.AddParse(delegate(object sender, ParsePropEventArgs args)
            {

                Email mail = args.Val as Email;

                if (mail != null)
                {

                    // When b is true, only emails with a negative Id get the extra fields; when b
                    // is false or missing, every email gets them.
                    if (b != null && ((bool)b))
                    {
                        if (mail.Id < 0)
                        {
                            // Inbox rows get needReply true, along with the mail's haveRead flag.
                            args.JObject.Add("needReply", true);
                            args.JObject.Add("haveRead", mail.haveRead ? true : false);
                            args.Handled = true;
                        }

                    }
                    else
                    {

                        args.JObject.Add("needReply", true);
                        args.JObject.Add("haveRead", mail.haveRead ? true : false);
                        args.Handled = true;
                    }
                }


            });




            // The filtered Email search is returned with GET allowed.
            return Json(this.oService.Search<Email>(this, prop), JsonRequestBehavior.AllowGet);
        }



        #endregion

        #region 已发邮件os
        public JsonResult GetSentMailLog()
        {
            // Same sender state, global range and delete-flag area as the inbox action.
            const PersonState state = PersonState.sender;
            SearchProp prop = new SearchProp(model.LoggedUserId, 1);
            prop.Range = SearchRange.Global;

            prop.QueryArea = QueryArea.IncludeDelFlagArea;

            List<long> mids;

            // The same "inboxOrSent" value decides which filter branch runs below.
            var b = prop.Unknown<long, bool>("inboxOrSent");

            prop.ExtraFilter = delegate(IQueryable data)
            {

                // SendedBox records for the current user, fetched this time without a person
                // state.
                SysActionResult sar = this.oService.SearchUEmail<SendedBox>(this, SearchTarget.User);
                // mids holds the EFromUser ids of those records; with none found, it holds only
                // -10010.
                mids = sar.Count > 0 ? ((IQueryable)sar.Data).Cast<SendedBox>().Select(t => t.EFromUser.Id).ToList() : new List<long>(new long[] { -10010L });

                // With no "inboxOrSent" value, only emails whose Id is in mids are returned.
                if (b == null)
                    return data.Cast<Email>().Where(t => mids.Contains(t.Id));

                bool inbox = (bool)b;


                if (!inbox)
                {
                    // Both the false and true branches fetch the valid-delete links and keep the
                    // EmailIds that belong to the logged-in user.
                    SysActionResult sar1 = this.oService.SearchDelEmail(this, target: SearchTarget.Delete, ps: PersonState.validDelete);
                    List<long> dmids = sar1.Count > 0 ? ((IQueryable)sar1.Data).Cast<ToEmail>().Where(t => t.UserId == GetLoginUser().Id).Select(t => t.EmailId).ToList() : null;

                    // When there are no deleted links, the false branch keeps only mids. Otherwise
                    // it keeps mids minus the deleted ids: mids {5, 6, 7} with deleted {6} leaves
                    // 5 and 7.
                    if (dmids == null)
                        return data.Cast<Email>().Where(t => mids.Contains(t.Id));
                    else
                        return data.Cast<Email>().Where(t => mids.Contains(t.Id) && !(dmids.Contains(t.Id)));
                }
                else
                {
                    SysActionResult sar1 = this.oService.SearchDelEmail(this, target: SearchTarget.Delete, ps: PersonState.validDelete);
                    // GetLoginUser() is called inside the lambda, once for each delete link
                    // checked.
                    List<long> dmids = sar1.Count > 0 ? ((IQueryable)sar1.Data).Cast<ToEmail>().Where(t => t.UserId == GetLoginUser().Id).Select(t => t.EmailId).ToList() : null;

                    // In the true branch, with no deleted links, the query is returned unfiltered,
                    // not limited to mids.
                    if (dmids == null)
                        return data;
                    else
                    {
                        // With deleted links, the true branch applies the same mids-minus-deleted
                        // rule as the false branch.
                        return data.Cast<Email>().Where(t => mids.Contains(t.Id) && !(dmids.Contains(t.Id)));
                    }
                }

            };
            prop.AddParse(delegate(object sender, ParsePropEventArgs args)
            {

                Email mail = args.Val as Email;

                if (mail != null)
                {

                    // Same rule as the inbox action: when b is true, only negative ids get the
                    // fields; otherwise every email does.
                    if (b != null && ((bool)b))
                    {
                        if (mail.Id < 0)
                        {

                            // Sent rows get needReply false, along with the mail's haveRead flag.
                            args.JObject.Add("needReply", false);
                            args.JObject.Add("haveRead", mail.haveRead ? true : false);
                            args.Handled = true;
                        }

                    }
                    else
                    {

                        args.JObject.Add("needReply", false);
                        args.JObject.Add("haveRead", mail.haveRead ? true : false);
                        args.Handled = true;
                    }
                }


            });




            // The Email search under this filter is returned with GET allowed.
            return Json(this.oService.Search<Email>(this, prop), JsonRequestBehavior.AllowGet);
        }
        #endregion

    }
}
