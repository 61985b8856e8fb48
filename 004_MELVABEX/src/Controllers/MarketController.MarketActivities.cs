/*
 * Serves the marketing activity pages of an MVC controller. Filter hooks narrow a UserRequest to
 * the users the current user may see, either as Expr conditions or as raw SQL with bound
 * parameters. JSON actions validate a MarketActivity and pass it to MarketActivityService to
 * create, update, publish or delete it. List and edit actions put permission flags and display
 * names into ViewData and return paged results. Each action reads the current session through curr
 * and reaches all data through m_services, usually inside a ReSet or ResetPageQuery lambda.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Linq.Expressions;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using MELVABEX.Utility;
using Newtonsoft.Json.Linq;
using System.Data;
using Common.Logging;

namespace MELVABEX.Controllers {
    /// <summary>
    /// 优惠券
    /// </summary>
    public partial class MarketController : BaseController {

        /// <summary>
        /// 营销活动列表过滤器
        /// </summary>
        /// <param name="request"></param>
        protected void MarketActivity_ParseConditions(UserRequest request) {
            // The permission set for the request's view selects which employees count as within
            // the leader's authority. Their ids become one UserId "I" condition added to whatever
            // conditions the request already holds.
            var p = m_services.UserService.GetUserPower(curr.Current.Id,request.ViewID);
            var users = m_services.UserService.GetEmployeesofLeADERInAuthority(curr, p);
            request.Conditions.Add(new Expr("UserId", BinaryBehavior.I, users.Select(s => (object)s.Id).ToArray()));
        }

        /// <summary>
        /// 营销活动列表过滤器
        /// </summary>
        /// <param name="request"></param>
        protected void MarketActivity_SqlBuilder( UserRequest request ) {
            var p = m_services.UserService.GetUserPower(curr.Current.Id, request.ViewID); 
            User curUser = m_services.UserService.FindDefault(curr.Current.Id);
            var users = m_services.UserService.SkipUsersInAuthority(p, curUser);
            var childs = m_services.UserService.GetChildUser(curUser);

            // Appends a WHERE clause to fromSql. A row matches if it belongs to the current user
            // or has Status 1, 2 or 3. The brace group then adds the optional user lists. With
            // both lists present the text reads "WHERE ((UserId= ?UserId OR Status IN(1,2,3)) {OR
            // UserId IN (?UsersList) OR UserId IN (?ChildsList)})".
            request.QueryScope.fromSql += " " + "WHERE ((UserId= ?UserId OR Status IN(1,2,3)) {OR ";
            if (users != null && users.Count > 0) {
                request.QueryScope.fromSql += " " + "UserId IN (?UsersList) OR ";
            }
            if (childs != null && childs.Count > 0) {
                request.QueryScope.fromSql += " " + "UserId IN (?ChildsList)";
            }
            request.QueryScope.fromSql += "})";

            // setValues is replaced, so any earlier bound values are dropped. Each list value is
            // added only under the same condition that appended its placeholder, which keeps the
            // placeholders and the values in step. UserId is always bound because the clause
            // always refers to it.
            request.QueryScope.setValues = new Dictionary<string, object>();
            if (users != null && users.Count > 0) {
                request.QueryScope.setValues.Add("UsersList",users.Select(s=>s.Id).ToList());
            }
            if (childs != null && childs.Count > 0) {
                request.QueryScope.setValues.Add("ChildsList", childs.Select(s=>s.Id).ToList());
            }

            request.QueryScope.setValues.Add("UserId",curr.Current.Id);
        }

        /// <summary>
        /// 删除营销活动
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult MarketActivity_Delete(long id) {
            // A marketing activity can be deleted only while State is 0. Any other state throws
            // ValidateError with a formatted business message, and DeleteTranslate is never
            // reached.
            return Json(ReSet(() => {
                var info = m_services.MarketActivityService.Get(id);
                if (info.State != 0) {
                    throw new ValidateError(FormatBusinessErrMsg("营销活动","删除","不为[未发布]状态"));
                }   
                return m_services.MarketActivityService.DeleteTranslate(id);
            }), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 发布营销活动
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult MarketActivity_Publish(long id) {
            // Publishing is left entirely to the service; the controller adds no state check of
            // its own.
            return Json(ReSet(() => m_services.MarketActivityService.PublishMarketActivityTranslate(id)), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 允许保存营销方案
        /// </summary>
        /// <param name="model">营销活动</param>
        /// <param name="isInsert">是否新增</param>
        public void AllowSaveMarketActivity(MarketActivity model, Boolean isInsert) {
            // The two required-field lists are the same except for SalesType, which is checked
            // only when inserting.
            if (isInsert) { 
                CheckRequireParam(
                         new ParamItem<string>(model.ActivityTheme,"营销活动主题")
                        ,new ParamItem<DateTime?>(model.PlanStartDate, "计划开始日期")
                        ,new ParamItem<DateTime?>(model.PlanEndDate, "计划结束日期")
                        ,new ParamItem<long>(model.CustomerType, "客户类型")
                        ,new ParamItem<long>(model.Customer, "客户名称")
                        ,new ParamItem<long>(model.Type, "活动类型")
                        ,new ParamItem<long>(model.SalesType, "销售类型")
                        ,new ParamItem<long>(model.MarketingCampaignId, "营销活动")
                        ,new ParamItem<long>(model.Position, "客户职位")
                        );
            } else {
                CheckRequireParam(
                    new ParamItem<string>(model.ActivityTheme, "营销活动主题")
                        , new ParamItem<DateTime?>(model.PlanStartDate, "计划开始日期")
                        , new ParamItem<DateTime?>(model.PlanEndDate, "计划结束日期")
                        , new ParamItem<long>(model.CustomerType, "客户类型")
                        , new ParamItem<long>(model.Customer, "客户名称")
                        , new ParamItem<long>(model.Type, "活动类型")
                        , new ParamItem<long>(model.MarketingCampaignId, "营销活动")
                        , new ParamItem<long>(model.Position, "客户职位")
                    );
            }
        }
        /// <summary>
        /// 新增营销活动
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult MarketActivity_Create(MarketActivity model) {
            return Json(ReSet(() => {
                AllowSaveMarketActivity(model,true);
                // Default values are applied only after the required fields have passed.
                // AddTranslate then receives the session together with the filled model.
                ObjectUtil.SetPropDefVal(model);
                return m_services.MarketActivityService.AddTranslate(curr,model);
            }),JsonRequestBehavior.AllowGet);
        }
     

        /// <summary>
        /// 更新营销活动
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult MarketActivity_Update(MarketActivity model) {
            return Json(ReSet(()=> {
                AllowSaveMarketActivity(model,false);
                // Unlike create, update does not call SetPropDefVal, so the model goes to
                // UpdateTranslate as it was bound.
                return m_services.MarketActivityService.UpdateTranslate(model);
            }),JsonRequestBehavior.AllowGet);
        }


        SysActionResult<SalesOpportunities> TransationShow(long id) {
            // The result wraps an array of strings. Its first entry is the creator's full name,
            // followed by the Value of each customer that GetLowerOrSingleKeyCustomers returns for
            // the creator under the current user's C_READ_SALE power.
            return ReSet<SalesOpportunities>(()=> { 
                var model = m_services.SalesOpportunitiesService.Get(id);
                m_services.SalesOpportunitiesService.ConveringSalesOpportunities(model);
                var d = LookupData(GetAllSalesChanceExtParams(),model.Cancel);
                // If the cancel code has no entry in the sales-chance parameters, CancelStr
                // becomes an empty string rather than null.
                model.CancelStr = d != null ? d.Data : "";


                var users = m_services.CustomerService.GetLowerOrSingleKeyCustomers( m_services.UserService.FindDefault(model.AddBy.Id),
                                m_services.UserService.GetUserPower(curr.Current.Id, C_READ_SALE)
                    ).Select(s=>s.Value).ToArray();
                var userss = new string[]{ model.AddBy.FullName };
                return JoinArray(userss,users);
                
            });
        }

        /// <summary>
        /// 提成系数确认
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult MarketActivity_UseRatioPublicity(long id) {
            return null;
        }

        /// <summary>
        /// 提成系数公示
        /// </summary>
        /// <param name="id"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        public ActionResult MarketActivity_DetailShow(long id, DateTime time) {
            return null;
        }

        /// <summary>
        /// 从找指定视图的数据字典的指定字典类型
        /// </summary>
        /// <param name="viewId"></param>
        /// <param name="dictTypes"></param>
        /// <returns></returns>
        private IList<DictionaryData> GetUserdictsByDictType(long viewId, DictionaryData[] dictTypes) {
            // Each entry's Data is used as a dictionary type name and queried with the ids of the
            // users within authority for viewId. Results are concatenated in the order the types
            // were given. An empty dictTypes array returns an empty list.
            var p = m_services.UserService.GetUserPower(curr.Current.Id, viewId);
            var users = m_services.UserService.GetEmployeesofLeADERInAuthority(curr, p);
            

            var dicts = new List<DictionaryData>();
            foreach (var dictType in dictTypes) {
                dicts.AddRange(m_services.DictionaryService.GetDictsbyDicttypeAndIds(dictType.Data, users.Select(s => s.Id).ToArray()));
            }

            return dicts;

        }
        /// <summary>
        /// 从找指定视图的数据字典的指定字典类型
        /// </summary>
        /// <param name="viewId"></param>
        /// <param name="dictType"></param>
        /// <returns></returns>
        private IList<DictionaryData> GetUserdictsByDictType(long viewId, string dictType) {
            var p = m_services.UserService.GetUserPower(curr.Current.Id, viewId);
            var users = m_services.UserService.GetEmployeesofLeADERInAuthority(curr,p);
            // This lookup passes curr and the fixed C_SALES_VIEW to the dictionary service, so the
            // result does not depend on the viewId argument.
            return m_services.DictionaryService.GetDictsbyDicttypeAndIds(dictType, curr,C_SALES_VIEW);
        }
        /// <summary>
        /// 获取数据字典
        /// </summary>
        /// <param name="dictType"></param>
        /// <returns></returns>
        private IList<DictionaryData> GetUserdictsByDictType(string dictType) {
            // This does the same dictionary lookup as the two-argument string overload, scoped to
            // the C_SALES_VIEW view.
            var p = m_services.UserService.GetUserPower(curr.Current.Id, C_SALES_VIEW);
            var users = m_services.UserService.GetEmployeesofLeADERInAuthority(curr, p);
            return m_services.DictionaryService.GetDictsbyDicttypeAndIds(dictType, curr, C_SALES_VIEW);
        }

        /// <summary>
        /// 获取客户类型代理
        /// </summary>
        /// <returns></returns>
        public IList<Position> GetPositions() {
            // Returns the positions whose Customer_Id column equals 0.
            SqlKV[] members = new SqlKV[]{
                new SqlKV("Customer_Id",0)
            };
            return m_services.PositionService.FindAll(members) ;
        }

        /// <summary>
        /// 通过客户id 获取改客户职位
        /// </summary>
        /// <param name="cid"></param>
        /// <returns></returns>
        public IList<Position> GetPositions(long cid) {
            // Returns the positions whose Customer_Id equals cid. A cid with no positions gives
            // whatever empty result FindAll returns.
            SqlKV[] members = new SqlKV[]{
                new SqlKV("Customer_Id",cid)
            };
            return m_services.PositionService.FindAll(members) ;
        }

        private object getSaleChancePermission(){
            var a=false;
            var b = false;
            var c = false;
            var d = false;
            var e = false;
            var f = false;
            var g = false;
            // w counts how many of the seven sales-chance rights are granted. Each letter flag
            // records one check, and the result maps them to Delete, Update, Create, Warrant,
            // TransferDA, Activation and Deactivation in that order.
            var w = 0;
            if (curr.HasAuthorize(C_SALEDELETE, 0, AuthCheckBehavior.Return)) {
                a = true; w++;
            }
            if (curr.HasAuthorize(C_SALEUPDATE, 0, AuthCheckBehavior.Return)) {
                b = true; w++;
            }
            if (curr.HasAuthorize(C_SALECREATE, 0, AuthCheckBehavior.Return)) {
                c = true; w++;
            }
            if (curr.HasAuthorize(C_SALEWARRANT, 0, AuthCheckBehavior.Return)) {
                d = true; w++;
            }
            if (curr.HasAuthorize(C_SALECHANGEDA, 0, AuthCheckBehavior.Return)) {
                e = true; w++;
            }
            if (curr.HasAuthorize(C_SALEACTIVATION, 0, AuthCheckBehavior.Return)) {
                f = true; w++;
            }
            if (curr.HasAuthorize(C_SALEDEACTIVATION, 0, AuthCheckBehavior.Return)) {
                g = true; w++;
            }
            // When all seven checks pass, every flag is set to true together.
            if (w == 7) {
                a = true;
                b= true;
                c= true;
                d= true;
                e= true;
                f= true;
                g= true;
            }
            
            // Show is always true whatever the checks return. The anonymous object is returned as
            // object, so callers can only read it by reflection or serialization.
            return new   {
                        Delete=a,
                        Update=b,
                        Create=c,
                        Warrant=d,
                        TransferDA=e,
                        Activation=f,
                        Deactivation=g
                        ,Show=true
           };
        }

        private object getSaleChance2Permission() {
            var a = false;
            var b = false;
            var c = false;
            // The three letter flags map to Update (C_EDIT), Delete (C_REMOVE) and Create (C_ADD).
            // Show is always true.
            if (curr.HasAuthorize(C_EDIT, 0, AuthCheckBehavior.Return)) {
                a = true;
            }
            if (curr.HasAuthorize(C_REMOVE, 0, AuthCheckBehavior.Return)) {
                b = true;
            }
            if (curr.HasAuthorize(C_ADD, 0, AuthCheckBehavior.Return)) {
                c = true;
            }
          
            return new {
                Update = a,
                Delete = b,
                Create = c,
                Show=true
            };
        }

         /// <summary>
        /// 将搜索的参数重构为能够分段解析和重建的搜索数据(搜索方案)
        /// </summary>
        /// <param name="request">用户请求</param>
        protected void MarketActivity_ParseConditions2(UserRequest request) {
            // The loop walks a ToList copy because it removes and adds entries in
            // request.Conditions. Changing the live list while enumerating it would throw.
            foreach(var item in request.Conditions.ToList()) {
                switch (item.Left) { 
                    case "UserName":
                        // A UserName value has the form "name / from~to". For "name /x~y", the
                        // split on '/' gives ["name ", "x~y"], and TrimEnd makes the first part
                        // "name". Only trailing spaces are trimmed, so a space after the slash
                        // stays at the start of the time range.
                        var p = item.Right.ToString();
                        string[] ps = p.Split('/');
                        ps[0] = ps[0].TrimEnd(' ');
                        request.Conditions.Remove(item);
                        User u = m_services.UserService.FindByName(ps[0]);
                        // The UserName condition is replaced by a User "I" condition over the ids
                        // of that user's non-null subordinates. If no user has the name, the list
                        // is just {0}.
                        request.Conditions.Add(new Expr("User", BinaryBehavior.I, u==null?new object[]{ 0}:m_services.UserService.GetSubordinates(u).Where(w => w != null).Select(s => (object)s.Id).ToArray()));

                        if (ps.Length > 1) {
                            // The part after the slash is split on '~' and added as a Time
                            // condition. It is added only when the value contained a '/'.
                            request.Conditions.Add(new Expr("Time", BinaryBehavior.N, ps[1].Split('~'), BinaryBehavior.A));
                        }

                        break;
                }
            }
            
        }

        /// <summary>
        /// 获取营销活动列表
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public ActionResult MarketActivity_Index(UserRequest request) {
            // The flags come from curr.HasAuthorize with AuthCheckBehavior.Return. The view can
            // read them to decide which row actions to show.
            ViewData["Delete"] = curr.HasAuthorize(C_DELETE, 0, AuthCheckBehavior.Return);
            ViewData["Update"] = curr.HasAuthorize(C_UPDATE, 0, AuthCheckBehavior.Return);
            ViewData["Create"] = curr.HasAuthorize(C_CREATE, 0, AuthCheckBehavior.Return);
            ViewData["Show"] = curr.HasAuthorize(C_SHOW, 0, AuthCheckBehavior.Return);   
            ViewData["Publish"] = curr.HasAuthorize(C_PUBLISH, 0, AuthCheckBehavior.Return);   

            // The current user is loaded once, outside the lambda, and the paging query below
            // captures it.
            User curUser = m_services.UserService.FindDefault(curr.Current.Id);

            return ResetPageQuery<MarketActivity>(request, () => {

                // The paged condition query supplies only the record totals and the page size.
                var default_result = m_services.MarketActivityService.FindAllByPageAndCondition(request) as DataTablesPageQuery;
                // The rows themselves come from the full activity list, filtered in memory to the
                // user's own activities or states 1 to 3, newest id first. For example, with
                // iDisplayStart 20 and a page size of 10, this returns positions 21 to 30 of that
                // filtered list.
                var activity = m_services.MarketActivityService.GetAllActivityList(request).AsQueryable()
                    .Where(s => s.UserId == curUser.Id || (s.State >= 1 && s.State <= 3))
                    .OrderByDescending(s => s.Id)
                    .Skip(request.iDisplayStart)
                    .Take(default_result.ReadPageSize().Item1);

                // Totals are copied from default_result, not counted from the in-memory filtered
                // list.
                var last_result = new DataTablesPageQuery(activity.AsQueryable() as IQueryable<MarketActivity>, default_result.iTotalRecords, default_result.iTotalDisplayRecords);
                return last_result;
                
            });
        }
        /// <summary>
        /// 营销活动编辑器
        /// </summary>
        /// <returns></returns>
        public ActionResult MarketActivity_Edit(Int64 id = -1) {
            // With no id given, id is -1. ViewData is filled only when Get returns an activity.
            ViewData["Delete"] = curr.HasAuthorize(C_DELETE, 0, AuthCheckBehavior.Return);
            ViewData["Update"] = curr.HasAuthorize(C_UPDATE, 0, AuthCheckBehavior.Return);
            ViewData["Create"] = curr.HasAuthorize(C_CREATE, 0, AuthCheckBehavior.Return);
            ViewData["Show"] = curr.HasAuthorize(C_SHOW, 0, AuthCheckBehavior.Return);

            //客户Id
            var m = m_services.MarketActivityService.Get(id);
            if (m != null) {
                ViewData["Customer"] = m.Customer;

                if (m_services.CustomerService.Get(m.Customer) != null) {
                    // The customer is fetched once for the null check and again to read its Name.
                    ViewData["Name"] = m_services.CustomerService.Get(m.Customer).Name;
                }
                //活动类型
                if (m.Type != null) {
                    // The activity type is stored as a dictionary id. The view receives that
                    // entry's Data as the type name.
                    var t = m_services.DictionaryService.Get((long)m.Type);
                    ViewData["ActivityTypeName"] = t.Data;
                }
                //营销活动
                if (m.MarketingCampaignId != null) {
                    // The campaign's CampaignTheme is shown as the marketing campaign name.
                    var t = m_services.MarketingCampaignService.Get(m.MarketingCampaignId);
                    ViewData["MarketingCampaignName"] = t.CampaignTheme;
                }
                //销售机会
                if (m.SaleChance != null) {
                    // The linked sales opportunity is shown by its Title.
                    var t = m_services.SalesOpportunitiesService.Get(m.SaleChance);
                    ViewData["SaleChanceName"] = t.Title;
                }


                //承接人
                if (m.UserId != null) {
                    // ViewData["UserId"] holds the assignee's full name, not the id. It is set
                    // only when the user is found.
                    var t = m_services.UserService.Get((long)m.UserId);
                    if (t != null) {
                        ViewData["UserId"] = t.FullName;
                    }
                }
                
            }
            return View();
        }

        /// <summary>
        /// 智能过滤条件（营销方案)
        /// </summary>
        /// <param name="request"></param>
        protected void MarketActivity_MarketActivity2_ParseConditions2(UserRequest request) {
            var p = m_services.UserService.GetUserPower(curr.Current.Id, request.ViewID);
            User curUser = m_services.UserService.FindDefault(curr.Current.Id);
            var users = m_services.UserService.SkipUsersInAuthority(p, curUser);
            var childs = m_services.UserService.GetChildUser(curUser);
            // The ids of the users within authority and of the current user's child users are
            // merged into one list. An id in both lists appears twice, and if both lists are empty
            // the UserId condition gets an empty array.
            List<long> useridlist = new List<long>();
            if (users != null && users.Count > 0) {
                useridlist.AddRange(users.Select(s => s.Id).ToList());
            }
            if (childs != null && childs.Count > 0) {
                useridlist.AddRange(childs.Select(s => s.Id).ToList());
            }
            request.Conditions.Add(new Expr("UserId", BinaryBehavior.I, useridlist.Select(s => (object)s).ToArray()));
        }

        /// <summary>
        /// 获取营销方案列表
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public ActionResult MarketActivity_MarketActivity2_Index(UserRequest request) {
            ViewData["Delete"] = curr.HasAuthorize(C_DELETE, 0, AuthCheckBehavior.Return);
            ViewData["Update"] = curr.HasAuthorize(C_UPDATE, 0, AuthCheckBehavior.Return);
            ViewData["Create"] = curr.HasAuthorize(C_CREATE, 0, AuthCheckBehavior.Return);
            ViewData["Show"] = curr.HasAuthorize(C_SHOW, 0, AuthCheckBehavior.Return);

            return ResetPageQuery<MarketActivity>(request, () => {
                // The paged query runs first with the request's conditions. The authority id list
                // is then built the same way as in
                // MarketActivity_MarketActivity2_ParseConditions2.
                var default_result = m_services.MarketActivityService.FindAllByPageAndCondition(request) as DataTablesPageQuery;
                var p = m_services.UserService.GetUserPower(curr.Current.Id, request.ViewID);
                User curUser = m_services.UserService.FindDefault(curr.Current.Id);
                var users = m_services.UserService.SkipUsersInAuthority(p, curUser);
                var childs = m_services.UserService.GetChildUser(curUser);
                List<long> useridlist = new List<long>();

                if (users != null && users.Count > 0) {
                    useridlist.AddRange(users.Select(s => s.Id).ToList());
                }

                if (childs != null && childs.Count > 0) {
                    useridlist.AddRange(childs.Select(s => s.Id).ToList());
                }

                // Only the rows already on the fetched page are filtered by useridlist. A page can
                // therefore hold fewer rows than the page size, while the totals stay those of
                // default_result.
                var last_result = from election in default_result.rows.AsQueryable<MarketActivity>()
                                  where useridlist.Contains(election.UserId) == true
                                  select election;

                return new DataTablesPageQuery(last_result, default_result.iTotalRecords, default_result.iTotalDisplayRecords);

            });
        }

        #region 测试代码
        private SysActionResult<SalesOpportunities> TransationShowTest(long id) {
            // Unlike TransationShow, this skips ConveringSalesOpportunities and does not put the
            // creator's name first. The result holds only the customer values.
            return ReSet<SalesOpportunities>(() => {
                var model = m_services.SalesOpportunitiesService.Get(id);

                // The cancel lookup sets CancelStr on the model, but the model itself is not part
                // of the returned result.
                var d = LookupData(GetAllSalesChanceExtParams(), model.Cancel);
                model.CancelStr = d != null ? d.Data : "";


                var users = m_services.CustomerService.GetLowerOrSingleKeyCustomers(m_services.UserService.FindDefault(model.AddBy.Id),
                                m_services.UserService.GetUserPower(curr.Current.Id, C_READ_SALE)
                    ).Select(s => s.Value).ToArray();

                return users;
            });
        } 
        #endregion
    }
}
