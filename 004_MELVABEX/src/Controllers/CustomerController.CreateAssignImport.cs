/*
 * Handles the customer screens of a CRM: creating a customer and its contacts from posted JSON,
 * keyword and paged queries over customer pools, assigning customers to staff, moving customers
 * between groups and states, export, and import through a spreadsheet template. Nearly every
 * action is a thin wrapper that passes request values and fields of LoginInfo (user id, name,
 * manager flag, super-role flag) to CustomerService, UserService or PublicService, then returns
 * the result through Json. The service uses those LoginInfo values to limit the data to what the
 * signed-in user may see or change. The paged queries turn the request's page and limit into a
 * start offset, and the query and export actions turn caught exceptions into a SysActionResult
 * with Success false. For import, the template is built and downloaded first, an uploaded file id
 * is previewed with GetCustomerImportInfo, and the same id is then committed with ImportCustomer2.
 */
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using System.IO;
using System.Text;
using System.Web;

namespace MELVABEX.Controllers
{
    public partial class CustomerController : BaseController
    {
        #region 字段
        public CustomerController() { }
        #endregion

        #region 地理位置传值映射
        //地理位置判断数据准备
        public class SomeDis
        {
            /// <summary>
            /// Carries a value and an id for each address level (country, province, city, area and
            /// areadis) as longs, plus a reference back to a controller in this1.
            /// </summary>
            public long province { get; set; }
            public long provinceid { get; set; }
            public long city { get; set; }
            public long cityid { get; set; }
            public long areadis { get; set; }
            public long areaid { get; set; }
            public long country { get; set; }
            public long countryid { get; set; }
            public CustomerController this1 { get; set; }
        }
        #endregion

        #region 新建客户
        #region 新建数据准备
        /// <summary>
        /// 新建数据准备
        /// </summary>
        /// <returns></returns>
        public ActionResult NewPartData()
        {
            // JsonRequestBehavior.AllowGet is needed because MVC refuses to return a JsonResult to
            // a GET request without it. Actions here that omit it can only answer POSTs.
            return Json(PublicService.GetCustomerNewPartData(), JsonRequestBehavior.AllowGet);
        }
        #endregion
        #region 创建客户
        /// <summary>
        /// 创建客户
        /// </summary>
        /// <param name="customerStr">客户对象</param>
        /// <returns>是否成功</returns>
        public ActionResult CreateCustomer(string customerStr, string country, string countryid, string province, string provinceid, string city, string cityid, string areadis, string areaid)
        {
            #region 2.0
            // The address ids are parsed with long.Parse outside the try block. A missing or
            // non-numeric id therefore throws out of the action instead of becoming the
            // FormatError result below. Example: cityid "abc" raises FormatException before any
            // parsing of customerStr happens.
            Customer cust = new Customer();
            ////地址
            cust.CompanyCountryId = long.Parse(countryid);
            cust.CompanyProvinceId = long.Parse(provinceid);
            cust.CompanyCityId = long.Parse(cityid);
            cust.AreaDis = long.Parse(areadis);
            cust.CompanyAreaId = long.Parse(areaid);
            // AddBy holds the loaded User entity for the signed-in user, and Owner stores the same
            // user id as a raw number.
            cust.AddBy = new EntityBiz<User>().FindById(LoginInfo.UserId);
            cust.Owner = LoginInfo.UserId;
            cust.AddTime = System.DateTime.Now;
            string result;
            // The customer is filled from customerStr first, so that the callback below attaches
            // each parsed "lstContact" entry to an already populated entity. result keeps only the
            // value returned by ParseEntities, because the ParseEntity value is overwritten.
            try
            {
                // 解析并创建客户
                result = ParseEntity(customerStr, cust);

                // 创建联系方式
                result = ParseEntities(customerStr, "lstContact", c => c.Customer = cust);
            }
            catch
            {
                // Every exception from either parse step ends up here. It is reported as a JSON
                // string with the FormatError code, so the client receives an encoded string
                // inside the Json result, not an object.
                result = JsonConvert.SerializeObject(new SysActionResult
                {
                    Success = false,
                    Code = ((int)RequestCustomerActionResultCode.FormatError).ToString(),
                    Data = null
                });
            }

            return Json(result, JsonRequestBehavior.AllowGet);
            #endregion
        }
        #endregion
        #endregion

        #region 依据名字查询客户信息
        /// <summary>
        /// 依据名字查询客户信息
        /// </summary>
        /// <param name="name">客户名字</param>
        /// <returns>客户信息</returns>
        public string PublicLikeNames(string name)
        {
            // The search is narrowed by the SQL filter from GetDISSQLFilter for onlyCurrentUser,
            // and the service's third argument is fixed at 15.
            return CustomerService.PublicLikeNames(name, GetDISSQLFilter(onlyCurrentUser), 15);
        }

        /// <summary>
        /// 关键字查询客户
        /// </summary>
        /// <param name="keyword">关键字</param>
        /// <returns>客户</returns>
        ///         
        public ActionResult getPublicCustomers(string keyword)
        {
            try
            {
                int totalSize = 0;
                // Convert.ToInt32 turns a missing parameter into 0 and throws on non-numeric text,
                // which the catch below reports as QueryParamError. Example: page 3 with limit 20
                // gives start 40, while a missing page gives start -20.
                int page = Convert.ToInt32(Request.Params["page"]);
                int pageSize = Convert.ToInt32(Request.Params["limit"]);
                // Results are restricted to the current user unless IsSuperRole is true, and a
                // null role counts as not super. totalSize is passed by ref so the service can
                // report the full match count alongside one page of rows.
                var obj = CustomerService.GetPublicCustomers(new PublicQueryOption
                {
                    keyword = keyword,
                    limit = pageSize,
                    start = (page - 1) * pageSize,
                    sort = string.Empty,
                    dir = string.Empty,
                    currentUserId = LoginInfo.UserId,
                    recycle = false,
                    onlyCurrentUser = LoginInfo.IsSuperRole != null ? !(bool)LoginInfo.IsSuperRole : true
                }, ref totalSize);
                // The client receives total, the full count for its pager, and results, the
                // current page.
                var res = new SysActionResult
                {
                    Success = true,
                    Data = new
                    {
                        total = totalSize,
                        results = obj
                    }
                };
                // This success reply has no AllowGet, but the error reply below does, so a GET
                // request can only get the error shape.
                return Json(res);
            }
            catch (Exception e)
            {
                string str;
                // Only NHibernate query errors get a readable message through
                // QueryExceptionHandle. Any other exception gets an empty message, but both kinds
                // use the QueryParamError code.
                if (e is NHibernate.QueryException)
                    str = Utils.ExceptionHandle.QueryExceptionHandle.Handle(e as NHibernate.QueryException);
                else
                    str = "";
                var result = new SysActionResult
                {
                    Success = false,
                    Message = str,
                    Code = ((int)RequestCustomerActionResultCode.QueryParamError).ToString(),
                    Data = null
                };
                return Json(result, JsonRequestBehavior.AllowGet);
            }
        }
        #endregion

        #region 查询核心企业客户信息
        public ActionResult FoundationCustomerList()
        {
            try
            {
                int totalSize = 0;
                // Paging works as in getPublicCustomers, except that keyword is always empty.
                int page = Convert.ToInt32(Request.Params["page"]);
                int pageSize = Convert.ToInt32(Request.Params["limit"]);
                // IsSuperRole is cast to bool directly here. A null role throws
                // InvalidOperationException, and the catch below turns it into a QueryParamError
                // reply.
                var obj = CustomerService.GetFoundationCustomers(new PublicQueryOption
                {
                    keyword = string.Empty,
                    limit = pageSize,
                    start = (page - 1) * pageSize,
                    sort = string.Empty,
                    dir = string.Empty,
                    currentUserId = LoginInfo.UserId,
                    recycle = false,
                    onlyCurrentUser = !(bool) LoginInfo.IsSuperRole
                }, ref totalSize);
                var res = new SysActionResult
                {
                    Success = true,
                    Data = new
                    {
                        total = totalSize,
                        results = obj
                    }
                };
                return Json(res);
            }
            catch (Exception e)
            {
                string str;
                if (e is NHibernate.QueryException)
                    str = Utils.ExceptionHandle.QueryExceptionHandle.Handle(e as NHibernate.QueryException);
                else
                    str = "";
                var result = new SysActionResult
                {
                    Success = false,
                    Message = str,
                    Code = ((int)RequestCustomerActionResultCode.QueryParamError).ToString(),
                    Data = null
                };
                return Json(result, JsonRequestBehavior.AllowGet);
            }
        }
        #endregion

        #region 批量指派客户
        /// <summary>
        /// 数据交接（经理操作）
        /// 也就是 （管理员操作）
        /// </summary>
        /// <param name="entUserIdStr"></param>
        /// <param name="customerIdStr"></param>
        /// <returns></returns>
        [NonAction]
        public ActionResult AssignCustomers(long empUserId, string customerChangeOwnersIdStr)
        {
            // NonAction keeps MVC from routing to this overload, so requests reach only the
            // string-based AssignCustomers below. Both overloads pass the id string first and the
            // target user second, and restrict the change to the current user unless the super
            // role is set.
            var result = CustomerService.AssignCustomers(customerChangeOwnersIdStr, empUserId, LoginInfo.Name, LoginInfo.IsManager, !(bool)LoginInfo.IsSuperRole, LoginInfo.UserId);
            return Json(result, JsonRequestBehavior.AllowGet);
        }
        #endregion

        #region 一键分配
        /// <summary>
        /// 一键分配
        /// </summary>
        /// <param name="entUserIdStr">被分配的业务员id</param>
        /// <param name="customerIdStr">客户id串</param>
        /// <returns>分配结果</returns>
        public ActionResult AssignCustomers(string entUserIdStr, string customerIdStr)
        {
            // Convert.ToInt64 gives 0 for a null entUserIdStr, and throws uncaught for non-numeric
            // text. customerIdStr goes to the service unchanged as one string.
            var result = CustomerService.AssignCustomers(customerIdStr, Convert.ToInt64(entUserIdStr), LoginInfo.Name, LoginInfo.IsManager, !(bool)LoginInfo.IsSuperRole, LoginInfo.UserId);
            return Json(result, JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// 批量分配核心企业
        /// </summary>
        /// <param name="empUserId">用户ID</param>
        /// <param name="customerChangeOwnersIdStr">核心企业ID串</param>
        /// <returns>分配结果</returns>
        public ActionResult AssignFoundationCustomers(string entUserIdStr, string customerIdStr)
        {
            // This uses the same argument pattern as AssignCustomers, but sends the ids to the
            // foundation-customer assignment in the service.
            var result = CustomerService.AssignFoundationCustomers(customerIdStr, Convert.ToInt64(entUserIdStr), LoginInfo.Name, LoginInfo.IsManager, !(bool)LoginInfo.IsSuperRole, LoginInfo.UserId);
            return Json(result, JsonRequestBehavior.AllowGet);
        }
        #endregion

        #region 客户页批量操作字段获取
        /// <summary>
        /// 客户页批量操作字段获取
        /// </summary>
        /// <returns></returns>
        public ActionResult CustomerFieldForManager(string keyword)
        {
            // GetValueOrDefault treats a null super-role flag as false, so such a user is not an
            // admin and sees only their own scope.
            var result = UserService.GetDataGridUserList(new MELVABEX.Service.User.UserQueryOption
            {
                keyword = keyword,
                cuid = LoginInfo.UserId,
                isManager = LoginInfo.IsManager,
                isAdmin = LoginInfo.IsSuperRole.GetValueOrDefault(),
                recycle = false,
                onlyCurrentUser = !LoginInfo.IsSuperRole.GetValueOrDefault()
            });
            return Json(result);
        }
        #endregion
        #region 获取负责人数据
        public ActionResult GetDirectorByNameOrUserName(string empName)
        {
            var result = UserService.GetDirectorByNameOrUserName(empName, LoginInfo.UserId);
            return Json(result);
        }
        #endregion


        #region 获取分配客户列表
        /// <summary>
        /// 获取分配客户
        /// </summary>
        /// <returns></returns>
        public ActionResult GetAssignCustomers()
        {
            return null;
        }
        #endregion

        #region 评分规则(暂弃用)
        /// <summary>
        /// 维护客户评分规则
        /// </summary>
        /// <returns>评分项集合，客户评分规则集合</returns>
        public ActionResult KeepCustomerRule()
        {
            return null;
        }
        #endregion

        #region 手机查询显示客户状态，主要是沟通阶段 
        public ActionResult PhoneCustomerState()
        {
            // The mobile client calls this with GET, hence AllowGet.
            var obj = PublicService.PhoneCustomerState();
            return Json(obj, JsonRequestBehavior.AllowGet);
        }
        #endregion
        #region 3.0
        #region 分组(弃用)
        /// <summary>
        ///  根据条件获取不同分组下的客户
        /// </summary>
        public ActionResult CustomerGroups(string keyword, int LevelId, int alloc, int start, int limit, int order, int num)
        {
            return null;
        }
        /// <summary>
        /// 客户组移动
        /// </summary>
        /// <param name="Id">客户Id</param>
        /// <param name="groupId">客户组Id</param>
        /// <param name="cstate">企业属性</param>
        public void MoveGroup(string Id, long groupId, string cstate, int level)
        {
            // A void action sends an empty response, so the client gets no success or failure
            // payload for the move.
            CustomerService.MoveGroup(Id, groupId, cstate, level);
        }
        /// <summary>
        /// 客户组删除
        /// </summary>
        /// <param name="Id">客户Id</param>
        /// <param name="groupId">客户组Id</param>
        public void MoveOutGroup(string Id, long groupId)
        {
            CustomerService.MoveOutGroup(Id, groupId);
        }
        #endregion
        #region 正常修改雇员
        #region 业务员更改雇员
        /// <summary>
        /// 雇员更改（业务员操作）
        /// </summary>
        /// <param name="customerId"></param>
        /// <returns></returns>
        public ActionResult ChangeCustomerUser(long customerId)
        {
            // Reads the tuple's Item1 as the record id (reid) and Item3 as the current user
            // entity. Item3 must be non-null because its Id and FullName are dereferenced.
            var ccInfo = PublicService.GetChangeCustomerChangeInfo(customerId);
            // myRole tells the client which flow to show: "manager" when IsManager is set,
            // otherwise "user". users lists every user from UserService as id and name pairs for
            // the picker.
            var result = new
            {
                success = true,
                data = new
                {
                    myRole =LoginInfo.IsManager ? "manager" : "user",
                    change = new
                    {
                        reid = ccInfo.Item1,
                        entUserId = ccInfo.Item3.Id,
                        entUserName = ccInfo.Item3.FullName
                    },
                    users = (from m in UserService.GetUsers()
                                  select new
                                  {
                                       id = m.Id,
                                       name = m.FullName
                                  }).ToList()
                }
            };
            return Json(result);
        }
        #endregion

        #region 批量业务员更改雇员
        /// <summary>
        /// 批量雇员更改（业务员操作）
        /// </summary>
        /// <param name="entUserIdStr"></param>
        /// <param name="customerChangeOwnersIdStr"></param>
        /// <param name="batchCustomerIds"></param>
        /// <returns></returns>
        public ActionResult ChangeCustomerUsers(long entUserId, string customerChangeOwnersIdStr)
        {
            // Unlike AssignCustomers, this passes only the user name and the manager flag, with no
            // super-role scope and no user id.
            var result = CustomerService.ChangeCustomerUsers(customerChangeOwnersIdStr, entUserId, LoginInfo.Name, LoginInfo.IsManager);
            return Json(result);
        }
        #endregion
        #endregion


        #endregion 3.0

        #region 3.5
        #region 客户状态分组并返回其数量
        /// <summary>
        /// 客户状态分组并返回其数量
        /// </summary>
        /// <returns></returns>
        public ActionResult CustomerStateCount()
        {
            // This reply uses lower-case success and data in an anonymous object, not
            // SysActionResult, so clients read different property names here.
            var result = new
            {
                success = true,
                data = CustomerService.CustomerStateCount()
            };
            return Json(result);
        }

        #endregion
        #region 根据客户状态查询客户
        /// <summary>
        /// 根据客户状态查询客户
        /// </summary>
        /// <param name="keyword"></param>
        /// <param name="state"></param>
        /// <param name="alloc"></param>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public ActionResult CustomerSet(string keyword, long state, int importance, int alloc, int start, int limit, int order, int num)
        {
            return null;
        }
        #endregion
        #region 客户转移
        public ActionResult CustomerStateChange(string id, long csId)
        {
            var result = CustomerService.CustomerStateChange(id, csId);
            return Json(result);
        }
        #endregion
        #endregion 3.5

        /// <summary>
        ///  获取企业名称和联系人系统推荐串
        /// </summary>
        /// <param name="cname"></param>
        /// <param name="ctname"></param>
        /// <returns></returns>
        public ActionResult GetCustomerSysNames(string cname, string ctname)
        {
            var result = CustomerService.GetCustomerSysNames(cname, ctname);
            return Json(result);
        }

        #region 客户导出功能
        /// <summary>
        /// 客户导出功能
        /// </summary>
        /// <param name="customerId"></param>
        /// <param name="moduleId"></param>
        /// <returns></returns>
        public ActionResult CustomerExport(string idStr, long moduleId, int setId)
        {
            // Only CusAppException is turned into a failure reply with its message after a fixed
            // prefix. Other exceptions leave the action.
            try
            {
                var result = CustomerService.CustomerExport(idStr, moduleId, setId, LoginInfo.UserId);
                return Json(result);
            }
            catch (CusAppException e)
            {
                return Json(new SysActionResult
                {
                    Success = false,
                    Message = "客户信息导出失败:" + e.Message
                });
            }
               
        }
        #endregion

        #region 项目中客户导出功能
        /// <summary>
        /// 客户导出功能
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="moduleId"></param>
        /// <returns></returns>
        public ActionResult CustomerExportToProject(long projectId, long moduleId, int setId)
        {
            try
            {
                // The project's customer ids are looked up first, then passed as a list to the
                // same kind of export that CustomerExport starts from an id string.
                List<long> idStr = ProjectCustomerRclService.ExportProject2Customer(projectId);
                var result = CustomerService.CustomerExportToProject(idStr, moduleId, setId, LoginInfo.UserId);
                return Json(result);
            }
            catch (CusAppException e)
            {
                return Json(new SysActionResult
                {
                    Success = false,
                    Message = "客户信息导出失败:" + e.Message
                });
            }

        }
        #endregion

        #region 获取客户状态和客户报表号地址
        /// <summary>
        /// 获取客户状态和客户报表号地址
        /// </summary>
        /// <param name="csId"></param>
        /// <param name="instId"></param>
        /// <param name="moduleId"></param>
        /// <returns></returns>
        public ActionResult GetCustomerCSAndReportNo(long customerId)
        {
            var result = CustomerService.GetCustomerCSAndReportNo(customerId);
            return Json(result);
        }
        #endregion

        #region 客户导入
        /// <summary>
        /// 显示导入临时文件的数据集
        /// </summary>
        /// <param name="id"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public ActionResult ImportCustomer(long fileId)
        {
            // This makes the same service call as ImportCustomer2 below. IsSuperRole.Value throws
            // when the role flag is null.
            var result = CustomerService.ImportCustomer2(fileId, LoginInfo.Name, LoginInfo.IsSuperRole.Value, LoginInfo.IsAllMember);
            return Json(result);
        }

        /// <summary>
        /// 客户导入模板生成,,参数暂时没有用到，在这里保持留着
        /// </summary>
        /// <returns></returns>
        public ActionResult CreateCustomerImportTemplate(ExportHeaderColumn[] column)
        {
            // The array order sets the column order of the generated template, which has 36
            // columns, all with an empty Renderer.
            ExportHeaderColumn[] headerColumn = new ExportHeaderColumn[]{
                        new ExportHeaderColumn { Name = "客户名称", Renderer = "" },
                        new ExportHeaderColumn { Name = "客户类型", Renderer = "" },
                        new ExportHeaderColumn { Name = "开户行", Renderer = "" },
                        new ExportHeaderColumn { Name = "客户来源", Renderer = "" },
                        new ExportHeaderColumn { Name = "登记资本", Renderer = "" },
                        new ExportHeaderColumn { Name = "实到资本", Renderer = "" },
                        new ExportHeaderColumn { Name = "细分", Renderer = "" },
                        new ExportHeaderColumn { Name = "类型", Renderer = "" },
                        new ExportHeaderColumn { Name = "客户标签", Renderer = "" },
                        new ExportHeaderColumn { Name = "规模", Renderer = "" },
                        new ExportHeaderColumn { Name = "法人", Renderer = "" },
                        new ExportHeaderColumn { Name = "分公司", Renderer = "" },
                        new ExportHeaderColumn { Name = "子公司", Renderer = "" },
                        new ExportHeaderColumn { Name = "红白名单", Renderer = "" },
                        new ExportHeaderColumn { Name = "地址行业", Renderer = "" },
                        new ExportHeaderColumn { Name = "开户银行账号", Renderer = "" },
                        new ExportHeaderColumn { Name = "地址", Renderer = "" },
                        new ExportHeaderColumn { Name = "客户规模类型", Renderer = "" },
                        new ExportHeaderColumn { Name = "企业类型", Renderer = "" },
                        new ExportHeaderColumn { Name = "简介", Renderer = "" },
                        new ExportHeaderColumn { Name = "传真", Renderer = "" },
                        new ExportHeaderColumn { Name = "邮编", Renderer = "" },
                        new ExportHeaderColumn { Name = "网址", Renderer = "" },
                        new ExportHeaderColumn { Name = "企业简称", Renderer = "" },
                        new ExportHeaderColumn { Name = "优先等级", Renderer = "" },
                        new ExportHeaderColumn { Name = "注册时间", Renderer = "" },
                        new ExportHeaderColumn { Name = "年营业额", Renderer = "" },
                        new ExportHeaderColumn { Name = "准Ａ级", Renderer = "" },
                        new ExportHeaderColumn { Name = "客户备注", Renderer = "" },
                        new ExportHeaderColumn { Name = "企业意向", Renderer = "" },
                        new ExportHeaderColumn { Name = "上市地", Renderer = "" },
                        new ExportHeaderColumn { Name = "业务机会", Renderer = "" },
                        new ExportHeaderColumn { Name = "沟通手段", Renderer = "" },
                        new ExportHeaderColumn { Name = "随手记录", Renderer = "" },
                        new ExportHeaderColumn { Name = "客户生命周期", Renderer = "" },
                        new ExportHeaderColumn { Name = "客户状态", Renderer = "" }
                         };
            // The template is named customer_import_template, the same base name that
            // DownloadCustomerImportTemplate opens with a .xls extension.
            var result = CusExcelHelper.CreateTemplateXls2("customer_import_template", headerColumn);
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        [HttpGet]
        public ActionResult DownloadCustomerImportTemplate()
        {
            #region 文件下载代码
            // FileMode.Open throws if the template file does not yet exist under the configured
            // fileSaveRelativePath.
            FileStream stream = new FileStream(CusConfig.AppSetting("fileSaveRelativePath") + "/customer_import_template.xls", FileMode.Open);
            Response.Clear();
            // The file is copied into memory in 1024-byte chunks until Read returns 0, which marks
            // the end of the stream.
            byte[] buffer = new byte[1024];
            MemoryStream ms = new MemoryStream();
            int bytesRead;
            while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                ms.Write(buffer, 0, bytesRead);
            }
            stream.Close();
            // The download name is URL-encoded so that its non-ASCII characters survive in the
            // header.
            Response.AddHeader("Content-Disposition", "attachment; filename=" + Server.UrlEncode("CRM系统客户导入表格.xls"));
            Response.Charset = "UTF-8";
            Response.ContentType = "application/octet-stream";
            Response.ContentEncoding = Encoding.GetEncoding("UTF-8");
            // GetBuffer can return a longer array than the data written, so only ms.Length bytes
            // are sent.
            Response.OutputStream.Write(ms.GetBuffer(), 0, (int)ms.Length);
            Response.Flush();
            // Response.End stops the request here, so the null returned below is not what the
            // client receives.
            Response.End();
            return null;
            #endregion
        }
        #endregion

        #region 客户展示列
        /// <summary>
        /// 客户可展示列
        /// </summary>
        /// <returns></returns>
        public ActionResult CustomerShowColumn()
        {
            return Json(CustomerService.CustomerShowColumns(), JsonRequestBehavior.AllowGet);
        }
        #endregion

        #region 客户池客户名称模糊查找
        /// <summary>
        /// 客户池客户名称模糊查找
        /// </summary>
        /// <returns></returns>
        public string PubicCusLikeName(string name)
        {
            // Both pool lookups use the same service method and filter. The added true argument in
            // PubicFoundCusLikeName switches it to the foundation-customer variant.
            return CustomerService.PubicCusLikeName(name, GetDISSQLFilter(onlyCurrentUser));
        }

        /// <summary>
        /// 客户池客户名称模糊查找
        /// </summary>
        /// <returns></returns>
        public string PubicFoundCusLikeName(string name)
        {
            return CustomerService.PubicCusLikeName(name, GetDISSQLFilter(onlyCurrentUser), true);
        }
        #endregion

        #region 预览导入的客户数据
        public ActionResult GetCustomerImportInfo(long fileId)
        {
            // This only previews the rows of the uploaded file for the same user scope that
            // ImportCustomer2 later uses to import them.
            var result = CustomerService.GetCustomerImportInfo(fileId, LoginInfo.Name, LoginInfo.IsSuperRole.Value, LoginInfo.IsAllMember);
            return Json(result, JsonRequestBehavior.AllowGet);
        }
        #endregion

        #region 执行客户导入
        public ActionResult ImportCustomer2(long fileId)
        {
            var result = CustomerService.ImportCustomer2(fileId, LoginInfo.Name, LoginInfo.IsSuperRole.Value, LoginInfo.IsAllMember);
            return Json(result, JsonRequestBehavior.AllowGet);
        }
        #endregion

        /// <summary>
        /// 判断第一电话
        /// </summary>
        /// <param name="lstContact"></param>
        /// <returns></returns>
        public bool MainPhones(object lstContact)
        {
            // Returns true only when exactly one contact has isMainPhone equal to "1". Example:
            // flags 1,0,0 give true, while 1,1 or 0,0 or an empty list give false. The argument
            // must be a JArray, or the cast throws. An entry without isMainPhone throws
            // NullReferenceException on ToString.
            var flag = true;
            int count =0;
            //判断第一电话
            var mainphones = lstContact;
            JArray jArr = (JArray)mainphones;
            for (int i = 0; i < jArr.Count; i++)
            {
                var val = jArr[i];
                if(val["isMainPhone"].ToString()=="1")
                {
                    count++;
                }
            }
            if (count == 0 || count >= 2)
            {
                flag = false;
            }

            return flag;
        }
    }
}
