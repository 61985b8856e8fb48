/*
 * HR resume-tracking actions that list, filter and page resumes and change their state in batches.
 * HRResumeList and TrackerRecord load dictionary, department, position and user lists into
 * ViewData for their views. GetHRResumeList narrows a Resume query with a keyword predicate, the
 * combined predicate from infodata and a sort column checked by IsResumePropertyPath, then fetches
 * the page rows as JSON and reshapes each row in a JSReturn callback. AssignUser, AbortResume,
 * UpdateResumeSchedule and TerminationResume loop over posted resume ids, update each resume and
 * write a Tracker record using the logged-in user from Session. Every action reaches the data
 * store through the shared Servicebase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using NHibernate;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
    public partial class HRController:BaseController
    {
       
        #region 简历相关
        /// <summary>
        /// 岗位简历列表
        /// </summary>
        /// <param name="page"></param>
        /// <param name="managerColor"></param>
        /// <param name="PositionId"></param>
        /// <param name="maxnum"></param>
        /// <returns></returns>
        public JsonResult ResumesData(PageInfo page, long[] managerColor,string PositionId, int maxnum = 0)
        {
            // Passes the paging, colour and position arguments straight to
            // HRServiceHelp.GetResumesData; maxnum defaults to 0 when the request omits it.
            return Json(HRServiceHelp.GetResumesData(page, managerColor, PositionId, maxnum));
        }

        /// <summary>
        /// 应聘岗位简历列表
        /// </summary>
        /// <param name="page"></param>
        /// <param name="managerColor"></param>
        /// <param name="PositionId"></param>
        /// <returns></returns>
        public JsonResult ResumesDataForInterview(PageInfo page, long[] managerColor, string PositionId)
        {
            // Calls the same helper as ResumesData but without maxnum, so the helper's own default
            // for that argument applies.
            return Json(HRServiceHelp.GetResumesData(page, managerColor, PositionId));
        }

        /// <summary>
        /// 最新简历
        /// </summary>
        /// <param name="Keyword"></param>
        /// <returns></returns>
        public JsonResult LatestResume(string Keyword)
        {
            // Returns whatever HRServiceHelp.GetLatestResume builds for the keyword, serialized as
            // JSON; a null Keyword is passed on unchanged.
            return Json(HRServiceHelp.GetLatestResume(Keyword));
        }

        /// <summary>
        /// 简历详情列表页面
        /// </summary>
        /// <returns></returns>
        public ActionResult HRResumeList()
        {
            // Process stages come from the applyProcess dictionary in Number order, with the entry
            // whose Number is 6 left out of the list.
            var parseproc = Servicebase.Linq<Dictionaries>().Where(w => w.Vcode == "applyProcess" && w.Number != 6).OrderBy(w => w.Number).ToList();
            var sex= Servicebase.Linq<Dictionaries>().Where(w => w.Vcode == "applySex").OrderBy(w => w.Number).ToList();
            var comstatus= Servicebase.Linq<Dictionaries>().Where(w => w.Vcode == "applyCommunicateStatus").OrderBy(w => w.Number).ToList();
            var IMPortance= Servicebase.Linq<Dictionaries>().Where(w => w.Vcode == "resumeImPortance").OrderBy(w => w.Number).ToList();
            var education = Servicebase.Linq<Dictionaries>().Where(w => w.Vcode == "eduLevel").OrderBy(w => w.Number).ToList();
            var depart= Servicebase.Linq<Group>().OrderBy(w => w.Number).ToList();
            var position= Servicebase.Linq<Recruling>().OrderBy(w => w.Number).ToList();
            // Channels are DictionaryData rows whose parent dictionary has Vcode ResumeSource,
            // ordered by Sort rather than Number.
            var channel= Servicebase.Linq<DictionaryData>().Where(c => c.Dictionary.Vcode == "ResumeSource").OrderBy(w => w.Sort).ToList();
            var user= Servicebase.Linq<User>().ToList();
            // Each Insert at index 0 pushes earlier entries down, so the final order is Id 0
            // "选择员工", then Id -1 "全部员工", then the real users; infodata treats a users value of
            // "-1" as no user filter.
            user.Insert(0, new User() { Id=-1,FullName = "全部员工" });
            user.Insert(0, new User() { Id=0,FullName = "选择员工"});
            var applySource= Servicebase.Linq<Dictionaries>().Where(w => w.Vcode == "SOURCE").OrderBy(w => w.Number).ToList();
            var resumePost = Servicebase.Linq<Dictionaries>().Where(w => w.Vcode == "RLING").OrderBy(w => w.Number).ToList();
            // Prepends a placeholder source with Id 0 so the first dropdown option is the "应聘来源"
            // label rather than a real source.
            applySource.Insert(0, new Dictionaries() { Id=0, Data = "应聘来源"});
            // The view reads these lists by key, so the ViewData key strings must match the names
            // the view uses.
            ViewData["user"] = user;
            ViewData["channel"] = channel;
            ViewData["parseproc"] = parseproc;
            ViewData["applySource"] = applySource;
            ViewData["resumePost"] = resumePost;
            ViewData["sex"]= sex;
            ViewData["comstatus"]= comstatus;
            ViewData["importance"]= IMPortance;
            ViewData["education"] = education;
            ViewData["depart"] =depart;
            ViewData["position"]=position;
            return View();
        }

        /// <summary>
        /// 获取简历管理列表
        /// </summary>
        /// <param name="curPage"></param>
        /// <returns></returns>
        public ActionResult GetResumeList(PageInfo<ResumeListFilter> curPage)
        {
            try
            {
                // The keyword is URL-decoded only for filter mode 9, the name search in
                // GetHRResumeList's switch; keywords in other modes are used as received.
                if (curPage.FilterEntity != null && curPage.FilterEntity.filterise == 9)
                {
                    curPage.FilterEntity.keyword = HttpUtility.UrlDecode(curPage.FilterEntity.keyword);
                }
                // A fresh non-generic PageInfo carries the paging values into the response,
                // because the result rows are not ResumeListFilter objects.
                var page = new PageInfo();
                page.PageSize = curPage.PageSize;
                page.CurrentPage = curPage.CurrentPage;
                page.TotalPages = curPage.TotalPages;
                page.TotalCount = curPage.TotalCount;

                if (null!=curPage.FilterEntity)
                {
                    // A sort request on postName is rewritten to postprocess before it reaches the
                    // query.
                    if (null != curPage.FilterEntity.sidx&& curPage.FilterEntity.sidx.Equals("postName"))
                        curPage.FilterEntity.sidx = "postprocess";
                    // With no filter object, sidx and sord stay unset; with one, a missing sort
                    // column defaults to Id and a missing direction to desc.
                    page.sidx = null == curPage.FilterEntity.sidx ? "Id" : curPage.FilterEntity.sidx;
                    page.sord = null == curPage.FilterEntity.sord ? "desc" : curPage.FilterEntity.sord;
                }
                // Runs the named HQL query GetResumeListHQL, found through the controller type,
                // with the filter as parameters; the last argument is true only when a filter with
                // a sort column was supplied.
                var Entities = (Servicebase as HQLSimpleObjectService).ExecNhQuery(MethodBase.GetCurrentMethod().DeclaringType, curPage.FilterEntity, "GetResumeListHQL", null, curPage.FilterEntity != null && curPage.FilterEntity.sidx != null);
                // GetTotalCount runs the same named query for a count; only its first element is
                // used as the total.
                var totalrecord = Servicebase.GetTotalCount(curPage.FilterEntity, MethodBase.GetCurrentMethod().DeclaringType, "GetResumeListHQL");
                page.TotalCount = totalrecord[0];
                // Pages are rounded up, e.g. 45 records at PageSize 20 give 45/20 = 2.25, which
                // becomes 3 pages.
                page.TotalPages = (int)Math.Ceiling(Convert.ToDouble(totalrecord[0]) / Convert.ToDouble(curPage.PageSize));
                page.Entities = Entities;
                JSReturn js = new JSReturn(page, true, "获取成功", null);
                return Json(js, JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                // Any exception is replaced by a JSReturn built from an empty string, so the
                // client gets no error detail.
                JSReturn js = new JSReturn("");
                return Json(js, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// 简历详情列表
        /// </summary>
        /// <param name="curPage"></param>
        /// <returns></returns>
        public ActionResult GetHRResumeList(PageInfo<ResumeListFilter> curPage)
        {
            try
            {
                if (curPage.FilterEntity != null && curPage.FilterEntity.filterise == 9)
                {
                    curPage.FilterEntity.keyword = HttpUtility.UrlDecode(curPage.FilterEntity.keyword);
                }
                var list = new List<JObject>();
                // A missing filter is replaced by a default ResumeListFilter so that every later
                // FilterEntity access has an object to read.
                if (curPage.FilterEntity == null)
                {
                    curPage.FilterEntity = new ResumeListFilter();
                }
                var page = new PageInfo();
                page.PageSize = curPage.PageSize;
                page.CurrentPage = curPage.CurrentPage;
                page.TotalPages = curPage.TotalPages;
                page.TotalCount = curPage.TotalCount;
                page.sidx = null == curPage.FilterEntity.sidx ? "Id" : curPage.FilterEntity.sidx;
                page.sord = null == curPage.FilterEntity.sord ? "desc" : curPage.FilterEntity.sord;
                // Starts from an always-true query over all resumes, which the following steps
                // narrow one Where at a time.
                var Entities = Servicebase.Linq<Resume>(c => (true));
                // When explicit ids are posted, HrIdsOrId gains 6, 7 and 8 and postprocess is set
                // to 7; the ids are then matched as text, so "12,15" keeps Ids 12 and 15, and an
                // entry with spaces such as " 15" matches nothing.
                if (curPage.FilterEntity.ids != null && curPage.FilterEntity.ids != "")
                {
                    curPage.FilterEntity.HrIdsOrId = null == curPage.FilterEntity.HrIdsOrId ? new List<long>() : curPage.FilterEntity.HrIdsOrId;
                    curPage.FilterEntity.HrIdsOrId.Add(6);
                    curPage.FilterEntity.HrIdsOrId.Add(7);
                    curPage.FilterEntity.HrIdsOrId.Add(8);
                    curPage.FilterEntity.postprocess = 7;
                    string[] ids = curPage.FilterEntity.ids.Split(',');
                    Entities = Entities.Where(c => ids.Contains(c.Id + ""));
                }

                // A null or zero category means no category filter; a recruit id must be above
                // zero to filter.
                if (curPage.FilterEntity.categoryid != null && curPage.FilterEntity.categoryid != 0)
                {
                    Entities = Entities.Where(c => c.Recruit != null && c.Recruit.Category.Id == curPage.FilterEntity.categoryid);
                }

                if (curPage.FilterEntity.recruitid != null && curPage.FilterEntity.recruitid > 0)
                {
                    Entities = Entities.Where(c => c.Recruit != null && c.Recruit.Id == curPage.FilterEntity.recruitid);
                }
                // The default predicate keeps every row; filterise picks the field the keyword is
                // tested against, and any value not listed, such as 6, leaves the default in
                // place.
                Expression<Func<Resume, bool>> filterResume = (c) => true;
                switch (curPage.FilterEntity.filterise)
                {
                    case 1:
                        {
                            // Mode 1 is a substring test on the Id text, so keyword "12" matches
                            // Ids 12, 112 and 1205.
                            filterResume = (c) => (c.Id.ToString().Contains(curPage.FilterEntity.keyword));
                            break;
                        }
                    case 2:
                        {
                            // Modes 2 to 5 require an exact match on a related name or value and
                            // drop resumes whose related object is null.
                            filterResume = (c) => (c.User != null && c.User.FullName == curPage.FilterEntity.keyword);
                            break;
                        }
                    case 3:
                        {
                            filterResume = (c) => (c.Position == curPage.FilterEntity.keyword);
                            break;
                        }
                    case 4:
                        {
                            filterResume = (c) => (c.ILikeDepart != null && c.ILikeDepart.Name == curPage.FilterEntity.keyword);
                            break;
                        }
                    case 5:
                        {
                            filterResume = (c) => (c.Channel != null && c.Channel.Data == curPage.FilterEntity.keyword);
                            break;
                        }
                    case 7:
                        {
                            // Modes 7 to 9 are substring searches on telephone, WeChat and name.
                            filterResume = (c) => (c.Teleplone.Contains(curPage.FilterEntity.keyword));
                            break;
                        }
                    case 8:
                        {
                            filterResume = (c) => (c.Wechat.Contains(curPage.FilterEntity.keyword));
                            break;
                        }
                    case 9:
                        {
                            filterResume = (c) => (c.Name.Contains(curPage.FilterEntity.keyword));
                            break;
                        }
                }
                var totalrecord=0;
                // The caller's orderby value is kept here because the steps below overwrite it,
                // and it is written back before the response is built.
                var orderby = curPage.FilterEntity.orderby;
                // The short codes "hr" and "it" stand for the HRTime and InterviewTime properties.
                if (curPage.FilterEntity.orderby == "hr")
                {
                    curPage.FilterEntity.orderby = "HRTime";
                }
                if (curPage.FilterEntity.orderby == "it")
                {
                    curPage.FilterEntity.orderby = "InterviewTime";
                }
                // Any value that does not resolve to a public Resume property path falls back to
                // Id, so only real properties reach the string-built OrderBy.
                if (!IsResumePropertyPath(curPage.FilterEntity.orderby))
                {
                    curPage.FilterEntity.orderby = "Id";
                }
                // With no keyword, the keyword predicate is skipped and only resumes with an
                // AddTime are kept; with a keyword, the keyword predicate applies and AddTime is
                // not checked.
                if (curPage.FilterEntity.keyword == null || curPage.FilterEntity.keyword.Trim() == "")
                {
                    Entities = Entities.Where(infodata(curPage.FilterEntity));
                    Entities = Entities.Where(c => c.AddTime != null);
                    // Only an exact "asc" sorts ascending; null or any other value sorts
                    // descending, whatever page.sord was set to.
                    if (curPage.FilterEntity.sord == "asc")
                    {
                        Entities = Entities.OrderBy("c." + curPage.FilterEntity.orderby, OrderMode.Asc);
                    }
                    else
                    {
                        Entities = Entities.OrderBy("c." + curPage.FilterEntity.orderby, OrderMode.Desc);
                    }
                    // The count is taken before paging so the total covers all matching rows, not
                    // just the current page.
                    totalrecord = Entities.Count();
                    var entity = Entities.Page(page);
                    // The current page's Ids are joined into a condition string, e.g. Ids 3, 8 and
                    // 9 give "id=(3,8,9)", and the JSON that GetResumeJson returns is parsed for
                    // its obj array of rows.
                    var JsonCode = ((db_Entities)Servicebase.Context).GetResumeJson("id=(" + string.Join(",", entity.ConvertAll(Resume => Resume.Id)) + ")");
                     dynamic aa = Newtonsoft.Json.Linq.JObject.Parse(JsonCode);
                    list = ((JArray)aa.obj).ToObject<List<JObject>>();
                }
                else
                {
                    // Same steps as the other branch, but the keyword predicate replaces the
                    // AddTime condition.
                    Entities = Entities.Where(infodata(curPage.FilterEntity));
                    Entities =Entities.Where(filterResume);
                    if (curPage.FilterEntity.sord == "asc")
                    {
                        Entities =Entities.OrderBy("c." + curPage.FilterEntity.orderby, OrderMode.Asc);
                    }
                    else
                    {
                        Entities = Entities.OrderBy("c." + curPage.FilterEntity.orderby, OrderMode.Desc);
                    }
                    totalrecord = Entities.Count();
                    var entity = Entities.Page(page);
                    var JsonCode = ((db_Entities)Servicebase.Context).GetResumeJson("id=(" + string.Join(",", entity.ConvertAll(Resume => Resume.Id)) + ")");
                    dynamic aa = Newtonsoft.Json.Linq.JObject.Parse(JsonCode);
                    list = ((JArray)aa.obj).ToObject<List<JObject>>();
                }
              
                // Restores the caller's orderby, undoing the rewrite to a property name or to Id.
                curPage.FilterEntity.orderby = orderby;
                page.TotalCount = totalrecord;
                // Uses the same rounding-up page count as GetResumeList, based on the filtered
                // total.
                page.TotalPages = (int)Math.Ceiling(Convert.ToDouble(totalrecord) / Convert.ToDouble(curPage.PageSize));
                page.Entities = list;
                // The callback hooks OnParseEntity, so every time it fires the current row object
                // is rewritten before serialization.
                JSReturn js = new JSReturn(page, true, "获取成功", (entity) =>
                {
                    entity.OnParseEntity += (sender, args) =>
                    {
                        // Marks the postid property as handled by setting Handled on its event.
                        if (args.PropName.Equals("postid"))
                            args.Handled = true;
                        args.JObject["chinaDate"] = (long)args.JObject.GetValue("chinaDate");
                        args.JObject["modifytime_format"] = args.JObject.GetValue("modifytime_format").ToString();
                        // An empty baoguantime_format becomes the marker "N"; any other value is
                        // cast to a long.
                        if (args.JObject.GetValue("baoguantime_format").ToString() == "")
                            args.JObject["baoguantime_format"] = "N";
                        else
                            args.JObject["baoguantime_format"] = (long)args.JObject.GetValue("baoguantime_format");
                        args.JObject["addtime_format"] = args.JObject.GetValue("addtime_format").ToString();
                        args.JObject["age"] = args.JObject.GetValue("age").ToString();
                        args.JObject["HRtime_format"] = args.JObject.GetValue("HRtime_format").ToString();
                        args.JObject["InterviewTime_format"] = args.JObject.GetValue("InterviewTime_format").ToString();
                        // Each row costs two extra queries: one finds the user from userID to add
                        // username, and one finds the DictionaryData for postprocess to add
                        // postname, with an empty string when either is not found.
                        var uss = Servicebase.Linq<User>(l => l.Id == long.Parse(args.JObject.GetValue("userID").ToString())).FirstOrDefault();
                        args.JObject.Add("username", null == uss ?"" : uss.FullName);
                        var pro = Servicebase.Linq<DictionaryData>(c => c.Id == (long)args.JObject.GetValue("postprocess")).FirstOrDefault();
                        args.JObject.Add("postname", null == pro ? "" : pro.Data);
                    };
                });
                return Json(js, JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                // As in GetResumeList, failures return an empty JSReturn with no error detail.
                JSReturn js = new JSReturn("");
                return Json(js, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// 简历详情列表分页筛选条件
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public Expression<Func<Resume, bool>> infodata(ResumeListFilter c)
        {
            //简历进程
            Expression<Func<Resume, bool>> filterResumePost = (a) => true;
            // Each filter starts as always-true and is replaced only when its field is set, so
            // after the AndAlso at the end, unset fields do not restrict the result.
            if (c.filterPost != null)
            {
                filterResumePost = (a) => c.filterPost.Contains(a.ParseProcess + "");
            }
            if (c.recruitprop!=null)
            {
                filterResumePost = (a) => c.filterPost.Contains(a.ParseProcess + "");
            }
            //简历沟通状态
            Expression<Func<Resume, bool>> filterStatus = (a) => true;
            if (c.status != null)
            {
                // Status, source, post and degree filters compare the resume's number, turned into
                // text, with the values posted in the matching filter field.
                filterStatus = (a) => c.status.Contains(a.CommunicateStatus + "");
            }
            //简历来源
            Expression<Func<Resume, bool>> filterresourceID = (a) => true;
            if (c.resourceID != null)
            {
                filterresourceID = (a) => c.resourceID.Contains(a.SourceId + "");
            }
            //简历职位
            Expression<Func<Resume, bool>> filterRLING = (a) => true;
            if (c.RLING != null)
            {
                filterRLING = (a) => c.RLING.Contains(a.PostId + "");
            }
            // postprop is assigned after RLING, so when both are set the exact PostId match wins.
            if (c.postprop != null)
            {
                filterRLING = (a) => a.PostId == c.postprop;
            }
            //简历部门
            Expression<Func<Resume, bool>> filterdeparts = (a) => true;
            // A first entry of "-1" means all departments; otherwise groups are chosen by Number
            // and each adds its own Id and the Ids of its direct children, e.g. a group with Id 3
            // whose children are 5 and 6 gives {3, 5, 6}.
            if (c.departs != null && c.departs[0] != "-1")
            {
                var depart = Servicebase.Linq<Group>().ToList().Where(o => c.departs.Contains(o.Number)).ToList();
                List<long> ds = new List<long>();
                for (int i = 0; i < depart.Count; i++)
                {
                    ds.Add(depart[i].Id);
                    // Only one level of children is collected, and the whole Group table is loaded
                    // again for each matched group.
                    var zk = Servicebase.Linq<Group>().ToList().Where(j => j.ParentId == depart[i].Id).ToList();
                    for (int j = 0; j < zk.Count; j++)
                    {
                        ds.Add(zk[j].Id);
                    }
                }
                // If no posted department code matches a group, ds stays empty and the department
                // filter keeps every resume.
                if (ds.Count > 0)
                {
                    filterdeparts = (a) => ds.Contains(a.Depart.Id);
                }
            }
            //简历人员
            Expression<Func<Resume, bool>> filteruser = (a) => true;
            // "-1" comes from the "全部员工" entry; any other value is a comma-separated Id list
            // compared as text.
            if (c.users != null && c.users != "-1")
            {
                var ids = c.users.Split(',');
                filteruser = (a) => ids.Contains(a.User.Id + "");
            }
            //简历年龄
            Expression<Func<Resume, bool>> filterage = (a) => true;
            // Age 0 means no filter; otherwise only the birth year is compared, so in year Y an
            // age of 30 keeps resumes born in Y-30, and a null birthday is excluded.
            if (c.age != 0)
            {
                var day = DateTime.Now.AddYears(-c.age);
                filterage = (a) => a.Birthday == null ? false : a.Birthday.Value.Year == day.Year;
            }
            //简历性别
            Expression<Func<Resume, bool>> filtersex = (a) => true;
            // A null value or "sexaging" skips the filter; any other value is parsed as an int and
            // compared with Sex.
            if (c.sex != "sexaging" && c.sex!=null)
            {
                filtersex = (a) => a.Sex == int.Parse(c.sex);
            }
            //简历学历
            Expression<Func<Resume, bool>> filterDegree = (a) => true;
            if (c.Degree != null)
            {
                filterDegree = (a) => c.Degree.Contains(a.Degree + "");
            }
            //简历跟踪时间
            Expression<Func<Resume, bool>> filterworkhope = (a) => true;
            // Apart from "-1" and "patient", workhope is a number of years: resumes pass if their
            // tracker's AddTime is null or that many years ago or earlier; a null workhope
            // converts to 0, so the cutoff is the current time.
            if (c.workhope != "-1" && c.workhope != "patient")
            {
                var day = DateTime.Now.AddYears(-Convert.ToInt32(c.workhope));
                filterworkhope = (a) => a.Tracker.AddTime == null ? true : a.Tracker.AddTime.Value <= day;
            }
            //简历分类
            Expression<Func<Resume, bool>> filtercategoryid = (a) => true;
            // GetHRResumeList applies the same category condition itself when categoryid is
            // non-zero; here a value of 0 also counts as a filter.
            if (c.categoryid != null)
            {
                filtercategoryid = (a) => a.Recruit != null && a.Recruit.Category.Id == c.categoryid;
            }

            //简历招聘职位
            Expression<Func<Resume, bool>> filterrecruitid = (a) => true;
            if (c.recruitid != null)
            {
                filterrecruitid = (a) => a.Recruit != null && a.Recruit.Id == c.recruitid;
            }
            //简历是否已终止
            Expression<Func<Resume, bool>> filterterminationstatus = (a) => true;
            // Only "1" restricts to terminated resumes; any other value keeps both terminated and
            // active ones.
            if (c.terminationstatus=="1")
            {
                filterterminationstatus = (a) =>a.TerminationStatus==true;
            }
            // Joins all thirteen predicates with AndAlso, so a resume must pass every one.
            return LinqBinder.AndAlso(filterterminationstatus, filterworkhope, filterDegree, filterresourceID, filterdeparts, filteruser, filterRLING, filterage, filterStatus,filterResumePost,filtersex,filtercategoryid,filterrecruitid);
        }

        /// <summary>
        /// 排序字段是否为简历实体的属性路径
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private static bool IsResumePropertyPath(string path)
        {
            // Null or empty fails, which makes GetHRResumeList fall back to sorting by Id.
            if (string.IsNullOrEmpty(path))
                return false;
            Type type = typeof(Resume);
            // Walks a dotted path one segment at a time, moving to each property's type, e.g.
            // "Recruit.Id" checks Recruit on Resume and then Id on the Recruit property's type;
            // names must match case exactly.
            foreach (var name in path.Split('.'))
            {
                var prop = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                if (prop == null)
                    return false;
                type = prop.PropertyType;
            }
            return true;
        }

        /// <summary>
        /// 跟踪记录详情
        /// </summary>
        /// <param name="resumeId"></param>
        /// <param name="resumePath"></param>
        /// <returns></returns>
        public ActionResult TrackerRecord(long resumeId, string resumePath)
        {
            // Uses the same stage list as HRResumeList, without the Number 6 entry, before the
            // resume's current stage is removed below.
            var parseprocs = Servicebase.Linq<Dictionaries>().Where(w => w.Vcode == "applyProcess" && w.Number!=6).OrderBy(w => w.Number).ToList();
            var depart= Servicebase.Linq<Group>().OrderBy(w => w.Number).ToList();
            var position = Servicebase.Linq<Recruling>().OrderBy(w => w.Number).ToList();
            var recruits = Servicebase.Linq<RecruitCategory>().OrderBy(w => w.Number) .ToList();
            var channel = Servicebase.Linq<DictionaryData>().Where(c => c.Dictionary.Vcode == "ResumeSource").OrderBy(w => w.Sort).ToList();
            var resume = Servicebase.Find<Resume>(resumeId);
            var cons = Servicebase.Linq<ContractManagement>().Where(o => o.Resume.Id == resumeId).ToList();
            // Loads the tracking history for this resume, newest first.
            var trails=Servicebase.Linq<Tracker>().Where(o => o.ResumeId == resumeId).OrderByDescending(c=>c.Number).OrderByDescending(o => o.Id).ToList();
            // Only positions with Recruiting equal to 1 are offered, newest Id first.
            var ris = Servicebase.Linq<Recruling>().Where(o => o.Recruiting == 1).OrderByDescending(c => c.Id).ToList();
            // Drops the stage whose Id equals the resume's current ParseProcess, so the list
            // offers only stages the resume is not already in.
            parseprocs.RemoveAll(c => (long)c.Id == long.Parse( resume.ParseProcess.ToString()));
            ViewData["trails"] = trails;
            ViewData["parseproc"] =parseprocs;
            ViewData["departs"] = depart;
            ViewData["positions"] = position;
            ViewData["channel"] = channel;
            ViewData["resume"] = resume;
            ViewData["recruits"] = recruits;
            ViewData["recruitings"] = ris;
            // resumePath is passed back to the view unchanged.
            ViewData["resumePath"] = resumePath;
            ViewData["coninfo"] = cons;
            return View();
        }

        /// <summary>
        /// 简历分配
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="u"></param>
        /// <param name="at"></param>
        /// <param name="r"></param>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult AssignUser(List<long> ids, string u, long at, String r) //指派业务员
        {
            try
            {
                // Ids are handled one at a time with no transaction, so if one fails, the resumes
                // before it stay updated and the client gets success=false with the message.
                foreach (var id in ids)
                {
                    var resume = Servicebase.Linq<Resume>().Where(c => c.Id == id).FirstOrDefault();
                    var user = (SessionLogin)Session[SessionLogin.SESSION_LOGIN];
                    // A null u becomes 0, and the user lookup then runs for Id 0.
                    var assignee = u != null ? long.Parse(u) : 0;
                    // A non-zero at sets both the assignee and the importance entry with that Id.
                    if (at != 0)
                    {
                        resume.User = Servicebase.Linq<User>().Where(c => c.Id == assignee).FirstOrDefault();
                        resume.IMPortant = Servicebase.Linq<DictionaryData>().Where(c => c.Id == at).FirstOrDefault();
                    }
                    else
                    {
                        resume.User = Servicebase.Linq<User>().Where(c => c.Id == assignee).FirstOrDefault();
                        if (resume.IMPortant == null)
                        {
                            // A resume with no importance takes one from the assignee's group: the
                            // text of ManagerSum before the first ']' is parsed as a
                            // DictionaryData Id, e.g. "12]4]" gives 12; this needs an assignee
                            // with a group.
                            var depart = Servicebase.Linq<Group>().Where(c => c.Id == resume.User.Group.Id).FirstOrDefault();
                            if(null!=depart)
                            resume.IMPortant = Servicebase.Linq<DictionaryData>().Where(c => c.Id == long.Parse(depart.ManagerSum.Split(']')[0])).FirstOrDefault();
                        }
                        else
                        {
                            // A resume that already has an importance gets the DictionaryData
                            // whose Value is 7, not its old value.
                            resume.IMPortant = Servicebase.Linq<DictionaryData>().Where(c => c.Value == 7).FirstOrDefault();
                        }
                    }
                    
                    Servicebase.Update<Resume>(resume);
                    //指派业务员后写入一条跟踪记录
                    if (r != "isresumepage")
                    {
                        var ts = Servicebase.Linq<Tracker>().Where(c => c.ResumeId == resume.Id).ToList();
                        var tr = ts[ts.Count - 1];
                        tr.Operationer = Servicebase.Find<User>(long.Parse(user.Id));
                        tr.ResumeId = resume.Id;
                        Servicebase.Save<Tracker>(tr);
                    }
                    else
                    {
                        // From the resume page, a new unread Tracker is added, with its stage
                        // taken from the Sort of the DictionaryData whose Id is the resume's
                        // ParseProcess.
                        var tracker = new Tracker();
                        tracker.AddTime = DateTime.Now;
                        tracker.IsRead = "未阅读";
                        tracker.Operationer = Servicebase.Find<User>(long.Parse(user.Id));
                        string level = Servicebase.Get<DictionaryData>(resume.ParseProcess).Sort.ToString();
                        tracker.ParseProcess = long.Parse(level);
                        tracker.ResumeId = resume.Id;
                        Servicebase.Save<Tracker>(tracker);
                    }
                    
                }
                return Json(new { success = true });
            }
            catch (Exception e)
            {
                return Json(new { success = false, msg = e.Message });
            }
        }

        /// <summary>
        /// 终止简历
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="at"></param>
        /// <param name="r"></param>
        /// <param name="d"></param>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult AbortResume(List<long> ids, long at, String r, DictionaryData d) //放弃简历
        {
            try
            {
                foreach (var id in ids)
                {
                    // Like AssignUser, each resume is saved on its own, and a failure part way
                    // leaves earlier resumes changed.
                    var resume = Servicebase.Linq<Resume>().Where(c => c.Id == id).FirstOrDefault();
                    var user = (SessionLogin)Session[SessionLogin.SESSION_LOGIN];
                    // CurrentInfo is set before Update so the save carries the current security
                    // context.
                    Servicebase.CurrentInfo = MELVABEX.Utils.Security.CurrentInfo;
                    resume.UnSeleReason = d;
                    resume.UpdeductionTime = DateTime.Now;
                    // An aborted resume moves to stage 10, and its tracker stage below is read
                    // from the Sort of DictionaryData 10.
                    resume.ParseProcess = 10;
                    Servicebase.Update<Resume>(resume);
                    if (r != "isresumepage")
                    {
                        // Outside the resume page, the latest Tracker is reused just as in
                        // AssignUser, and it needs at least one to exist.
                        var ts = Servicebase.Linq<Tracker>().Where(c => c.ResumeId == resume.Id).ToList();
                        var tr = ts[ts.Count - 1];
                        tr.Operationer = Servicebase.Find<User>(long.Parse(user.Id));
                        tr.ResumeId = resume.Id;
                        Servicebase.Save<Tracker>(tr);
                    }
                    else
                    {
                        var tracker = new Tracker();
                        tracker.AddTime = DateTime.Now;
                        tracker.IsRead = "未阅读";
                        tracker.Operationer = Servicebase.Find<User>(long.Parse(user.Id));
                        string level = Servicebase.Get<DictionaryData>(10).Sort.ToString();
                        tracker.ParseProcess = long.Parse(level);
                        tracker.ResumeId = resume.Id;
                        Servicebase.Save<Tracker>(tracker);
                    }
                }
                return Json(new { success = true });
            }
            catch (Exception e)
            {
                return Json(new { success = false, msg = e.Message });
            }
        }

        /// <summary>
        /// 简历进程修改
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="ri"></param>
        /// <param name="parseProcess"></param>
        /// <param name="Scheduleremark"></param>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Post)]
        [ValidateInput(false)]
        public JsonResult UpdateResumeSchedule(List<long> ids, DictionaryData ri, string parseProcess, string Scheduleremark)
        {
            // One transaction spans every id: all updates commit together at the end, and any
            // exception rolls back the whole batch.
            ITransaction transaction = MELVABEX.Models.DataFacade.CurrentSession.BeginTransaction();
            try
            {
                foreach (var id in ids)
                {
                    var currentResume = Servicebase.Find<Resume>(id);
                    // parseProcess must be a numeric Dictionaries Id; a non-numeric value or a
                    // missing entry raises an exception and rolls back.
                    var process = Servicebase.Find<Dictionaries>(c => c.Id == long.Parse(parseProcess));
                    // The new stage is the Sort of the chosen DictionaryData, and that Sort is
                    // then used as an Id to read the stage label, e.g. ri.Id 25 with Sort 4 gives
                    // ParseProcess 4 and the Data of DictionaryData 4.
                    currentResume.ParseProcess = Servicebase.Find<DictionaryData>(ri.Id).Sort;
                    string level = Servicebase.Get<DictionaryData>(Servicebase.Find<DictionaryData>(ri.Id).Sort).Data;
                    var user = (SessionLogin)Session[SessionLogin.SESSION_LOGIN];
                    Servicebase.CurrentInfo = MELVABEX.Utils.Security.CurrentInfo;
                    Servicebase.Update<Resume>(currentResume);
                    //添加进展跟踪
                    Tracker trackerProgress = new Tracker();
                    trackerProgress.AddTime = DateTime.Now;
                    trackerProgress.IsRead = "未阅读";
                    // ValidateInput(false) on this action lets the remark contain markup without
                    // the request being rejected.
                    trackerProgress.Operationer = Servicebase.Find<User>(long.Parse(user.Id));
                    trackerProgress.ParseProcess = Servicebase.Find<DictionaryData>(ri.Id).Sort;
                    trackerProgress.ResumeId = currentResume.Id;
                    Servicebase.Save<Tracker>(trackerProgress);
                    // A communication record is added only when a remark is given; its text is the
                    // process Data, the stage label, "!" and the remark joined together.
                    if (!string.IsNullOrEmpty(Scheduleremark))
                    {
                        var concat = GetContact(id); //沟通记录对象
                        //添加沟通记录
                        Communicate commu = new Communicate();
                        commu.Communicaterecord = string.Format("{0}{1}!{2}",
                            Servicebase.Find<Dictionaries>(c => c.Id == long.Parse(parseProcess)).Data, level,
                            Scheduleremark);
                        commu.Concat = concat;
                        commu.Operationer = Servicebase.Find<User>(long.Parse(user.Id));
                        // Tracker stages 1, 3 and 4 record the TOOL entry with Value 7; every
                        // other stage uses the TOOL entry with Value 5.
                        if (trackerProgress.ParseProcess == 1 || trackerProgress.ParseProcess == 3 || trackerProgress.ParseProcess == 4)
                        {
                            commu.CommunicateType =  Servicebase.Linq<DictionaryData>().Where(c => c.Dictionary.Vcode == "TOOL" && c.Value == 7).FirstOrDefault(); ;
                        }
                        else
                        {
                            commu.CommunicateType = Servicebase.Linq<DictionaryData>().Where(c => c.Dictionary.Vcode == "TOOL" && c.Value == 5).FirstOrDefault();
                        }
                        Servicebase.Save<Communicate>(commu);
                    }
                    /******如果是录用 则向简历存储一个用户id*******/
                    if (process.Data.Trim() == "录用")
                    {
                        Servicebase.SetProperty("Resume", "employeeid", user.Id, "userid", id);
                    }
                }
                transaction.Commit();
                return Json(new { success = true });
            }
            catch (System.Exception e)
            {
                transaction.Rollback();
                return Json(new { success = false, msg = e.Message });
            }
        }

        /// <summary>
        /// 获取沟通记录
        /// </summary>
        /// <param name="resumeId"></param>
        /// <returns></returns>
        public Concat GetContact(long resumeId)
        {
            // If Servicebase is not an HQLSimpleObjectService, the as-cast yields null and this
            // call throws.
            Concat concat = (Servicebase as HQLSimpleObjectService).GetConcat(resumeId);
            return concat;
        }

        /// <summary>
        /// 查看简历合并记录
        /// </summary>
        /// <param name="resumeId"></param>
        /// <returns></returns>
        public ActionResult FindMergeRecords(long resumeId)
        {
            // Returns every merge record for the resume, and GET requests are allowed.
            var mergeRecords = Servicebase.Linq<MergeRecord>().Where(m => m.ResumeId == resumeId).ToList();
            return Json(new { success = true, data = mergeRecords }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 简历终止
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="resumeDictData"></param>
        /// <returns></returns>
        public ActionResult TerminationResume(List<long> ids, DictionaryData resumeDictData)
        {
            try
            {
                // No transaction wraps the loop, so the resumes before a failing id keep their
                // changes.
                foreach (long id in ids)
                {
                    var entity = Servicebase.Find<Resume>(id);
                    var user = (SessionLogin)Session[SessionLogin.SESSION_LOGIN];
                    Servicebase.CurrentInfo = MELVABEX.Utils.Security.CurrentInfo;
                    entity.UpdeductionTime = DateTime.Now;
                    // The reason is looked up again by the posted Id instead of saving the bound
                    // object directly; this method does not change ParseProcess.
                    entity.UnSeleReason = Servicebase.Find<DictionaryData>(resumeDictData.Id);
                    Servicebase.Update<Resume>(entity);
                    Tracker trackerProgress = new Tracker();
                    trackerProgress.AddTime = DateTime.Now;
                    trackerProgress.IsRead = "未阅读";
                    trackerProgress.Operationer = Servicebase.Find<User>(long.Parse(user.Id));
                    // The tracker stage is the Sort of DictionaryData 10, the same stage that
                    // AbortResume records.
                    string level = Servicebase.Get<DictionaryData>(10).Sort.ToString();
                    trackerProgress.ParseProcess = long.Parse(level);
                    trackerProgress.ResumeId = entity.Id;
                    Servicebase.Save<Tracker>(trackerProgress);
                    //清空简历提示
                    Servicebase.Linq<ResumeStatus>().Where(w => w.ResumeId == id).ToList().ForEach(w => Servicebase.Delete<ResumeStatus>(w.Id));
                }
                // Reports success after every id is processed; any exception returns its message
                // with success=false.
                return Json(new { success = true, msg = "操作成功！" }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                return Json(new { success = false, msg = e.Message }, JsonRequestBehavior.AllowGet);
            }
        }
        #endregion

    }
}
