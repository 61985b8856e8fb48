/*
 * Serves the user-account pages of the settings area: some actions only render views, and the rest
 * return an OperationResult as JSON, with AllowGet set on every JSON response. Persistence and
 * lookups are left to the services (UserService, RoleService, PostService, EmployeeArchiveService
 * and others). Create and update requests first reduce the posted role ids to roles that exist and
 * then add the master role. The "my info" and attention actions act for the signed-in user taken
 * from UserContext and refuse with PermissionIllegalResult when there is none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;

using MELVABEX.Models;

using System.Net.Http;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;

using Newtonsoft.Json;

namespace MELVABEX.Controllers
{
    public partial class SettingsController : BaseController
    {
        #region 用户管理

        /// <summary>
        /// 用户列表
        /// </summary>
        /// <returns></returns>
        [ActionName("User")]
        public ActionResult UserList()
        {

            return View();
        }

        /// <summary>
        /// 集团账号页面
        /// </summary>
        /// <returns></returns>
        public ActionResult GroupUser()
        {           
            return View();
        }

        #endregion

        #region 通讯录功能需求
        /// <summary>
        /// 通讯录管理列表
        /// </summary>
        /// <returns></returns>
        public ActionResult Myinfo()
        {
            return View();
        }

        /// <summary>
        /// 选中离开集团
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public ActionResult BatchLeftGroup(string ids)
        {
            try
            {
                // The service receives the literal text "ids" as its first argument and the posted
                // id string as its second.
                OperationResult ret = UserService.BatchLeftGroup("ids", ids);

                // The handler is attached to the returned result. For each User entity passed to
                // it, the handler fills in display-only fields: the position name and details from
                // an employee archive. Entities that are not User are skipped.
                ret.OnParseEntity += (sender, args) =>
                {
                    User m = args.Entity as User;
                    if (null == m)
                        return;

                    //插入岗位名
                    if (m.PositionId > 0)
                    {
                        // The name of the first matching post is used. If no post matches,
                        // PositionName becomes null.
                        var p = PostService.GetList<Post>(p2 => p2.Id == m.PositionId);
                        m.PositionName = p.Select(p2 => p2.Name).FirstOrDefault();
                    }

                    var empList = EmployeeArchiveService.GetList(m.OrganizationId);
                    // The archive is chosen by matching the archive's DepartmentId to the user's
                    // Id. Only the first match is used, and if nothing matches the four archive
                    // fields are left untouched.
                    var em = empList.FirstOrDefault(e => e.DepartmentId == m.Id);
                    if (null != em)
                    {
                        m.Myinfo = em.Myinfo;
                        m.Picture = em.Picture;
                        m.ArchiveId = em.Id;
                        m.Birthday = em.Birthday;
                    }
                };
                return Json(ret, JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                // Any exception from the batch call comes back as an Error result carrying the
                // exception message rather than as a server error.
                return Json(
                    new OperationResult(OperationResultType.Error, e.Message),
                    JsonRequestBehavior.AllowGet);
            }
        }

        #endregion
        #region 帐户管理模块

        /// <summary>
        /// 获取用户model
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [NonAction]
        public JsonResult GetUser(long id)
        {
            // Because of [NonAction], MVC cannot route a request to this method, so only other
            // code can call it.
            User model = UserService.Get(id);

            // The password is blanked before the model is put into the JSON, so the stored value
            // is never sent to the client.
            if (null != model)
                model.Password = string.Empty;
            if (null != model)
                return Json(new OperationResult(OperationResultType.Success, "", model), JsonRequestBehavior.AllowGet);
            return Json(
                new OperationResult(OperationResultType.Error, "没有找到账户"),
                JsonRequestBehavior.AllowGet);

        }

        /// <summary>
        /// 根据源地址复制
        /// </summary>
        /// <param name="model"></param>
        /// <param name="roleIds"></param>
        /// <returns></returns>
        public JsonResult PasteUser(User model, long[] roleIds)
        {
            // The duplicate check runs on the new user name before anything is copied. A taken
            // name returns an error without touching the source user.
            if (UserService.Exists(p => p.UserName == model.UserName))
                return Json(
                new OperationResult(OperationResultType.Error, "当前用户已存在"),
                JsonRequestBehavior.AllowGet);
            try
            {
                User m = UserService.Get(model.Id);
                string userName = model.UserName;
                // The copy starts from the stored user found by the posted Id, so only the posted
                // UserName survives from the request. Id is reset to 0 and a fresh Serial is
                // created, so the insert creates a new record.
                model = AutoMapper<User, User>.MapToNewObj(m);
                model.Id = 0;
                model.Serial = Guid.NewGuid();
                model.OrganizationId = m.OrganizationId;
                model.UserName = userName;

                // The first role id becomes the master role. A null or empty roleIds throws here,
                // and the catch below turns that into the "复制失败" error. A missing source user also
                // ends in that catch.
                model.MasterRole = roleIds[0];
                User sys = UserContext.GetSysUser();
                model.UpdateBy = sys.Id;
                UserService.Insert(model, roleIds);
                return Json(OperationResult.SaveSuccessResult, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new OperationResult(OperationResultType.Error, "复制失败",ex), JsonRequestBehavior.AllowGet);
            }

        }

        /// <summary>
        /// 保存User
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public JsonResult SaveUser(User model, long[] roleIds)
        {
            User us = UserContext.GetSysUser();
            // A user name that already exists is refused before any role or password work is done.
            if (UserService.Exists(p => p.UserName == model.UserName))
                return Json(
                new OperationResult(OperationResultType.Error, "当前用户已存在"),
                JsonRequestBehavior.AllowGet);

            IList<long> resultRoleIds = new List<long>();
            if (roleIds != null && roleIds.Length > 0)
            {
                // The posted ids are reduced to roles that exist, and then the master role is
                // added. For example, roleIds [3,5,9] where 9 does not exist and MasterRole 7
                // gives [3,5,7]. A null MasterRole adds 0. When no role ids are posted, the list
                // stays empty and no master role is added.
                resultRoleIds = RoleService.GetList<Role>(r => roleIds.Contains(r.Id)).Select(r => r.Id).ToList<long>();
                if (!resultRoleIds.Contains(model.MasterRole.GetValueOrDefault()))
                    resultRoleIds.Add(model.MasterRole.GetValueOrDefault());

            }
            // The stored password is derived from the user name together with the typed password.
            // That means UserName must already hold its final value at this point.
            model.Password = MELVABEX.Utility.CommonMethod.CombinePassword(model.UserName, model.Password);
            OperationResult result = UserService.Insert(model, resultRoleIds, us);
            //operate_log表数据插入
            foreach (var user in result.Tag as IList<User>)
            {
                // One operation-log entry is written for each user listed in the result's Tag,
                // after the insert has returned.
                new UserOperateLogManager().AddLog(GetLogContent(user), "");
            }

            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 编辑User
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public JsonResult UpdateUser(User model, long[] roleIds, long? groupId)
        {
            IList<long> resultRoleIds = new List<long>();
            if (roleIds != null && roleIds.Length > 0)
            {
                // The role list is normalised in the same way as in SaveUser: unknown ids are
                // dropped, and the master role (0 when null) is added only if some role ids were
                // posted.
                resultRoleIds = RoleService.GetList<Role>(r => roleIds.Contains(r.Id)).Select(r => r.Id).ToList<long>();

                if (!resultRoleIds.Contains(model.MasterRole.GetValueOrDefault()))
                    resultRoleIds.Add(model.MasterRole.GetValueOrDefault());
            }

            //cleaner
            roleIds = RoleService.GetList(r => r is R_CleanerRole).Select(r => r.Id).ToArray();
            // The work-area check runs only when the user keeps at least one cleaner role and
            // WorkAreaCode is not empty. The code must parse as a long. A parse failure or a
            // validation failure returns its message as an Error and skips the update.
            if (resultRoleIds.Any(x => roleIds.Contains(x)))
            {
                //如果是保洁员
                if (!string.IsNullOrEmpty(model.WorkAreaCode))
                    try { ValidateCommunityBelong(long.Parse(model.WorkAreaCode)); }
                    catch (Exception ex)
                    {
                        return Json(new OperationResult(OperationResultType.Error, ex.Message), JsonRequestBehavior.AllowGet);
                    }
            }

            OperationResult result = UserService.Update(model, resultRoleIds, groupId);

            if (result.ResultType == OperationResultType.Success)
            {
                OperationResult ret = result;
                // On success, the same display-field handler used in BatchLeftGroup is attached
                // before the result is returned. A failed result is returned without it.
                ret.OnParseEntity += (sender, args) =>
                {
                    User m = args.Entity as User;
                    if (null == m)
                        return;

                    //插入岗位名
                    if (m.PositionId > 0)
                    {
                        var p = PostService.GetList<Post>(p2 => p2.Id == m.PositionId);
                        m.PositionName = p.Select(p2 => p2.Name).FirstOrDefault();
                    }

                    var empList = EmployeeArchiveService.GetList(m.OrganizationId);
                    var e = empList.FirstOrDefault(e2 => e2.DepartmentId == m.Id);
                    if (null != e)
                    {
                        m.Myinfo = e.Myinfo;
                        m.Picture = e.Picture;
                        m.ArchiveId = e.Id;
                        m.Birthday = e.Birthday;
                    }
                };
                return Json(ret, JsonRequestBehavior.AllowGet);
            }
            else {
                return Json(result,JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// 删除User
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public JsonResult RemoveUser(long id)
        {
            User u = UserService.CheckUserPassValid();
            // The result of the password check above is not used here. The delete result from the
            // service is returned as it is.
            return Json(UserService.Delete(id), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 已禁用从事保洁的员工重新恢复在职，从事保洁的员工
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public JsonResult UpdateDisable(string ids, bool status)
        {
            // The comma-separated id string and the target status are wrapped into one request
            // object for the service.
            U_DisableFoType1<long> req = new U_DisableFoType1<long> { Ids = ids, Status = status };

            return Json(UserService.UpdateDisable(req), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// A列包含B列 userName同时包含phone
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public JsonResult CheckUserPhone(string userName, string phone, long id)
        {
            // The service looks up users by user name or phone. The id argument is not passed on.
            var res = UserService.GetListForUserOrPhone(userName, phone);
            return Json(res, JsonRequestBehavior.AllowGet);
        }

        #endregion

        #region 我的信息

        /// <summary>
        /// 获取当前用户信息
        /// </summary>
        /// <returns></returns>
        public JsonResult GetMyInfo()
        {
            // These assignments write onto the User returned by UserContext.CurrentUser. When
            // there is no signed-in user, the action returns null instead of a JSON result.
            User result = UserContext.CurrentUser;

            if (result != null)
            {
                var citys = CategoryService.GetList();
                // WorkAreaCode is replaced by the matching category name when one exists.
                // Otherwise the raw code stays in place.
                var city = citys.FirstOrDefault(c => c.Code == result.WorkAreaCode);
                if (null != city)
                    result.WorkAreaCode = city.Name;

                var allDeps = DepartmentService.GetAll();
                var depIds = result.GetDepartmentIds();
                //获取部门详细信息
                var deps = allDeps.Where(d => depIds.Contains(d.Id));
                // The names of the user's departments are joined with commas, for example
                // "Sales,Support". If none of the ids match, DepartmentNames is left unset.
                if (deps.Any())
                    result.DepartmentNames = string.Join(",", deps.Select(p3 => p3.Name));

                var post = PostService.Get(result.PositionId);
                if (null != post)
                    result.PositionName = post.Name;
                // Enum.Parse checks that "myInfo" is a PageReminds member and throws if it is not.
                // Its ToString gives back the member name, which is used as the reminder key.
                result.Remind = PageRemindService.GetRemind(UserContext.CurrentUser.Id, Enum.Parse(typeof(PageReminds), "myInfo").ToString());
                return Json(new OperationResult(OperationResultType.Success, "", result), JsonRequestBehavior.AllowGet);
            }
            else
                return null;
        }

        /// <summary>
        /// 检测用户名重复
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public JsonResult CheckUserName(string userName)
        {
            // The integer from the service is sent to the client unchanged. The client decides
            // what the number means for a duplicate name.
            int MaxId = UserService.CheckUserName(userName);
            return Json(MaxId, JsonRequestBehavior.AllowGet);

        }

        /// <summary>
        /// 保存我的信息设置
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public JsonResult SaveMyInfo(User user)
        {
            if (UserContext.CurrentUser == null || UserContext.CurrentUser.Id < 1)
                return Json(OperationResult.PermissionIllegalResult, JsonRequestBehavior.AllowGet);

            // The signed-in user's own id and name are passed along with the posted data, so the
            // save is tied to the current session.
            OperationResult result = UserService.SaveUserInfoSetting(user, UserContext.CurrentUser.Id, UserContext.CurrentUser.UserName);
   
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 关注功能需求
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public JsonResult AddAttention(User user)
        {

            if (UserContext.CurrentUser == null || UserContext.CurrentUser.Id < 1)
                return Json(OperationResult.PermissionIllegalResult, JsonRequestBehavior.AllowGet);

            var frm = HttpContext.Request.Form;
            long userId = UserContext.CurrentUser.Id;
            // The target id is read straight from the form. A missing or non-numeric value throws
            // here and is not caught in this action.
            long attenUserId = long.Parse(frm["attenUserId"]);
            // Only the signed-in user's entries that are marked as active attention are searched.
            // A match with the target user makes the request a duplicate.
            var attention =
                AttentionFriendService.GetModelList(a => a.UserId == userId && (bool)a.IsAttention).FirstOrDefault(f => f.AttentionFriendUserId == attenUserId);
            var result = new OperationResult();

            if (attention != null)
            {
                result.Message = "你已关注该用户";
                result.ResultType = OperationResultType.Error;
            }
            else
            {
                // A new attention record needs only the follower and the followed user ids. The
                // service fills in the rest and returns the result.
                AttentionFriend model = new AttentionFriend();
                model.UserId = userId;
                model.AttentionFriendUserId = attenUserId;
                result = AttentionFriendService.AddAttentionFriend(model);
            }
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 个人关注取消
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public JsonResult RemoveAttention(User user)
        {
            if (UserContext.CurrentUser == null || UserContext.CurrentUser.Id < 1)
                return Json(OperationResult.PermissionIllegalResult, JsonRequestBehavior.AllowGet);

            var frm = HttpContext.Request.Form;
            long userId = UserContext.CurrentUser.Id;
            long attenUserId = long.Parse(frm["attenUserId"]);
            // Removal is keyed by the signed-in user and the form's target id. The service's
            // result, whether success or error, is returned unchanged.
            var result = AttentionFriendService.Remove(userId, attenUserId);

            return Json(result, JsonRequestBehavior.AllowGet);
        }

        #endregion
    }
}
