/*
 * Role-management actions for the settings controller: copying, editing, authorizing and enabling
 * or disabling roles, plus endpoints that return department, post and user trees filtered by an
 * employee name. Each POST action first checks a numeric setting permission through
 * checkSettingAuth and answers with ToJson(success, message, source). Saving an authorization
 * writes through Role.SetRoleAuthorize and then clears the cached membership of every user who
 * holds that role. The tree endpoints share one name filter, which keeps only posts with a
 * matching user and groups with at least one such post. They also share a serializer hook that
 * trims the output.
 */
using System;
using System.IO;
using System.Web.Mvc;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using System.Linq;
using System.Collections.Generic;
using Brivenex.QDF.LinqToHqlProvider;
using MELVABEX.Utility;

namespace MELVABEX.Controllers
{
    public partial class SettingsController : BaseController
    {

        #region 角色管理

        /// <summary>
        /// 复制角色
        /// </summary>
        /// <returns></returns>
        [SysLogFilter("复制角色")]
        [HttpPost]
        public ActionResult CopyRole(ICBCRMQueryFactory factory, MemberShip memberShip, Role role, long oldid)
        {
            // Permission 9050002 gates copying; without it the request fails with the access
            // message before any role is looked up.
            bool isHaveAuth = checkSettingAuth(memberShip, 9050002L);
            if (!isHaveAuth)
            {
                return ToJson(false, Resource.AccessMeg, Resource.settingsControler);
            }
            // oldid names the source role, while the posted role supplies only the target Id that
            // receives the copied authorizations.
            Role oldRole = factory.Create<Role>().FirstOrDefault(e => e.Id == oldid);
            if (oldRole == null)
            {
                return ToJson(false, Resource.settingsRoleNotExist, Resource.settingsControler);
            }
            // Roles whose IsInnerRole flag is set are refused as copy sources.
            if (oldRole.IsInnerRole)
            {
                return ToJson(false, Resource.settingsInnerRoleNoCopy, Resource.settingsControler);
            }
            IList<RoleAuths> roleAuthsList = new List<RoleAuths>();
            // Loads every authorization row of the source role; with none, nothing is written but
            // success is still returned.
            List<RoleAuths> oldAuths = factory.Create<RoleAuths>().Where(e => e.Role == oldid).ToList();

            if (oldAuths.Count > 0)
            {
                foreach (RoleAuths ra in oldAuths)
                {
                    // Each row is rebuilt as a new RoleAuths pointing at role.Id, so the source
                    // role's rows stay untouched.
                    RoleAuths roleAuth = new RoleAuths();
                    roleAuth.Module = ra.Module;
                    roleAuth.Auth = ra.Auth;
                    roleAuth.Role = role.Id;
                    if (ra.RoleDataAuth == null)
                    {
                        roleAuth.RoleDataAuth = null;
                    }
                    else
                    {
                        roleAuth.RoleDataAuth = new RoleDataAuth();
                        roleAuth.RoleDataAuth.DataAuthModal = ra.RoleDataAuth.DataAuthModal;
                        // New lists are built so the copy shares no list instance with the source,
                        // and null lists become empty, e.g. Groups null gives an empty list while
                        // Posts [3, 7] gives a new list [3, 7].
                        roleAuth.RoleDataAuth.Groups = new List<long>(ra.RoleDataAuth.Groups ?? new List<long>());
                        roleAuth.RoleDataAuth.Posts = new List<long>(ra.RoleDataAuth.Posts ?? new List<long>());
                        roleAuth.RoleDataAuth.Users = new List<long>(ra.RoleDataAuth.Users ?? new List<long>());
                    }
                    roleAuthsList.Add(roleAuth);
                }
                if (roleAuthsList.Count > 0)
                {
                    // The target is reloaded by role.Id; when it is not found, no authorizations
                    // are saved and the method still returns success.
                    Role sysRole = factory.Create<Role>().FirstOrDefault(e => e.Id == role.Id);
                    if (sysRole != null)
                    {
                        sysRole.SetRoleAuthorize(roleAuthsList);
                    }
                }
            }
            return ToJson(true, Resource.OperSuccess, Resource.settingsControler);
        }

        /// <summary>
        /// 编辑角色
        /// </summary>
        /// <returns></returns>
        [SysLogFilter("编辑角色")]
        [HttpPost]
        public ActionResult EditRole(MemberShip memberShip, Role role, long id)
        {
            // Permission 9050003 gates editing.
            bool isHaveAuth = checkSettingAuth(memberShip, 9050003L);
            if (!isHaveAuth)
            {
                return ToJson(false, Resource.AccessMeg, Resource.settingsControler);
            }
            // The IsInnerRole flag is read from the posted role, and only super admins may edit a
            // role carrying it.
            if (role.IsInnerRole && !memberShip.IsSuperAdmin)
            {
                return ToJson(false, Resource.AccessMeg, Resource.settingsControler);
            }
            // A false result from udpateRole is reported with the role-not-exist message.
            bool result = role.udpateRole(role);
            if (!result)
            {
                return ToJson(false, Resource.settingsRoleNotExist, Resource.settingsControler);
            }
            return ToJson(true, Resource.OperSuccess, Resource.settingsControler);

        }

        /// <summary>
        /// 角色授权
        /// </summary>
        /// <param name="id"></param>
        /// <param name="factory"></param>
        /// <returns></returns>
        [SysLogFilter("角色授权")]
        [HttpGet]
        public ActionResult Authorize(ICBCRMQueryFactory factory, long? id)
        {
            List<Role> roles = null;
            factory.Create<RoleAuths>().Fetch(e => e.RoleDataAuth).ToList();
            // Only roles outside the recycle bin are listed, so a null id or the id of a recycled
            // role leaves role null in the response.
            roles = factory.Create<Role>().Where(e => e.InRecycleBin == false).ToList();
            var role = roles.Where(e => e.Id == id).FirstOrDefault();//根据Id获取当前角色信息

            // These navigation properties are left out of the JSON so the response does not walk
            // into related users, posts, authorizations or the parent and child roles.
            var option = new
            {
                ignoreProps = new List<string>() { "Users", "Posts", "RoleDataAuths", "RoleAuths", "Childs", "Father" }
            };
            // The handler ORs its own test into Handled, so a property already handled by another
            // subscriber stays handled.
            return ToJson(true, "", Resource.settingsControler, 
                new { role, roles },
                d => { d.OnParseProp += (s, a) => a.Handled = a.Handled || option.ignoreProps.Contains(a.PropName); });
        }


        /// <summary>
        /// 保存角色授权
        /// </summary>
        /// <param name="model">角色信息</param>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("保存角色授权")]
        public ActionResult SetAuthorize(MemberShip memberShip, Role model, IList<RoleAuths> roleAuths)
        {

            // Permission 9050007 gates saving authorizations.
            bool isHaveAuth = checkSettingAuth(memberShip, 9050007L);
            if (!isHaveAuth)
            {
                return ToJson(false, Resource.AccessMeg, Resource.settingsControler);
            }

            model.SetRoleAuthorize(roleAuths);

            // Users holding this role lose their cached membership, so their next request rebuilds
            // permissions from the new authorizations instead of stale ones.
            var users = QueryFactory.Query<User>().Where(e => e.Role.Id == model.Id).ToList();
            if (users.Count > 0)
            {
                List<long> userIds = users.Select(e => e.Id).ToList();


                //清除权限相关的缓存
                MELVABEXSessionManager.RemoveMemberShipCache(userIds);

            }



            return ToJson(true, Resource.OperSuccess, Resource.settingsControler);
        }

        /// <summary>
        /// 启用/禁用角色
        /// </summary>
        /// <returns></returns>
        [SysLogFilter("启用/禁用角色")]
        [HttpPost]
        public ActionResult SetStatus(Role model, long? id, IList<long> ids, bool isLock, MemberShip memberShip)
        {
            // Locking needs permission 9050005 and unlocking needs 9050006.
            long auth = isLock ? 9050005L : 9050006L;
            bool isHaveAuth = checkSettingAuth(memberShip, auth);
            // CurrRole is required because the self-disable checks below compare against its Id.
            if (!isHaveAuth || memberShip.CurrRole == null)
            {
                return ToJson(false, Resource.AccessMeg, Resource.settingsControler);
            }
            // A positive id means a single-role request; a null or non-positive id makes the
            // comparison false and falls through to the batch list in ids.
            if (id > 0)
            {
                if (model.IsInnerRole && !memberShip.IsSuperAdmin)
                {
                    return ToJson(false, Resource.AccessMeg, Resource.settingsControler);
                }

                // A caller may not change the status of the role they are currently using.
                if (id == memberShip.CurrRole.Id) //不允许禁用自己
                {
                    return ToJson(false, Resource.settingsNoDisableSelf, Resource.settingsControler);
                }
            }
            else
            {
                if (ids == null || ids.Count == 0)
                {
                    return ToJson(false, Resource.settingsControlerSelectNull, Resource.settingsControler);
                }
                // One forbidden id rejects the whole batch, not just that entry.
                if (ids.Contains(memberShip.CurrRole.Id))
                {
                    return ToJson(false, Resource.settingsNoDisableSelf, Resource.settingsControler);
                }
            }

            // The status change is delegated to the model with the lock flag and the batch ids.
            model.SetStatus(isLock, ids);
            // The success message is chosen by isLock.
            return ToJson(true, isLock ? Resource.settings_UnLock : Resource.settings_Lock, Resource.settingsControler);
        }

        #endregion 角色管理

        /// <summary>
        /// 查看部门/职位/用户列表
        /// </summary>
        /// <returns></returns>
        [SysLogFilter("查看部门/职位/用户列表")]
        [HttpGet]
        public ActionResult GetGroupPostUser(long? id, string empName, ICBCRMQueryFactory factory, MemberShip curr)
        {
            // A missing id is passed as 0, and the tree is built for the current membership.
            List<Group> groups = GetCurrMemberShipGroupPostUsers(null, factory, id.HasValue ? id.Value : 0, curr);
            // Without an employee name the full tree is returned unfiltered.
            if (!string.IsNullOrEmpty(empName))
            {
                var noHaveUsers = new List<Group>();
                foreach (var group in groups)
                {
                    if (group.Posts != null)
                    {
                        var noHavePosts = new List<Post>();
                        foreach (var post in group.Posts)
                        {
                            // String.Contains is an ordinal, case-sensitive substring test, e.g.
                            // "Ann" matches "Anna" but not "anna". A matching post keeps all of
                            // its users, not only the matching ones.
                            bool isExists = post.Users.Count(e => e.FullName.Contains(empName)) > 0;
                            if (isExists)
                            {
                                noHavePosts.Add(post);
                            }
                        }
                        if (noHavePosts.Count > 0)
                        {
                            // The group's Posts list is replaced in place, and groups with no
                            // posts or no matching post are dropped from the result.
                            group.Posts = noHavePosts;
                            noHaveUsers.Add(group);
                        }
                    }
                }
                groups = noHaveUsers;
            }
            // Posts is serialized only on Group entities, and users are cut down to Id, FullName
            // and UserName.
            return ToJson(true, "", Resource.settingsControler, groups, d => d.OnParseProp += (s, a) => a.Handled = a.Handled || (a.PropName == "Posts" && !(a.Entity is Group)) || (a.Entity is User && a.PropName != "Id" && a.PropName != "FullName" && a.PropName != "UserName"));
        }

        /// <summary>
        /// 查看部门/职位/用户列表【本人所在部门，不含自己】
        /// </summary>
        /// <param name="id"></param>
        /// <param name="factory"></param>
        /// <param name="curr"></param>
        /// <returns></returns>
        [HttpGet]
        public ActionResult GetGroupPostUserNoAuth(ICBCRMQueryFactory factory, MemberShip curr, long? id, string empName,bool? isJoin)
        {
            // The tree comes from GetGroupPostUsersNoAuth with isJoin passed through, and the same
            // name filter and output trimming are applied.
            List<Group> groups = GetGroupPostUsersNoAuth(id,factory, isJoin);
            if (!string.IsNullOrEmpty(empName))
            {
                var noHaveUsers = new List<Group>();
                foreach (var group in groups)
                {
                    if (group.Posts != null)
                    {
                        var noHavePosts = new List<Post>();
                        foreach (var post in group.Posts)
                        {
                            bool isExists = post.Users.Count(e => e.FullName.Contains(empName)) > 0;
                            if (isExists)
                            {
                                noHavePosts.Add(post);
                            }
                        }
                        if (noHavePosts.Count > 0)
                        {
                            group.Posts = noHavePosts;
                            noHaveUsers.Add(group);
                        }
                    }
                }
                groups = noHaveUsers;
            }
            return ToJson(true, "", Resource.settingsControler, groups, d => d.OnParseProp += (s, a) => a.Handled = a.Handled || (a.PropName == "Posts" && !(a.Entity is Group)) || (a.Entity is User && a.PropName != "Id" && a.PropName != "FullName" && a.PropName != "UserName"));
        }

        /// <summary>
        /// This variant calls GetGroupPostUsersNoAuth with isJoin fixed to true and otherwise
        /// filters and serializes the same way.
        /// </summary>
        public ActionResult GetGroupPostUsersJoin(ICBCRMQueryFactory factory, MemberShip curr, long? id, string empName)
        {
            List<Group> groups = GetGroupPostUsersNoAuth(id, factory, true);
            // The filtered list is created up front but replaces groups only when a name is given.
            var noHaveUsers = new List<Group>();
            if (!string.IsNullOrEmpty(empName))
            {
                foreach (var group in groups)
                {
                    if (group.Posts != null)
                    {
                        var noHavePosts = new List<Post>();
                        foreach (var post in group.Posts)
                        {
                            bool isExists = post.Users.Count(e => e.FullName.Contains(empName)) > 0;
                            if (isExists)
                            {
                                noHavePosts.Add(post);
                            }
                        }
                        if (noHavePosts.Count > 0)
                        {
                            group.Posts = noHavePosts;
                            noHaveUsers.Add(group);
                        }
                    }
                }
                groups = noHaveUsers;
            }
            return ToJson(true, "", Resource.settingsControler, groups, d => d.OnParseProp += (s, a) => a.Handled = a.Handled || (a.PropName == "Posts" && !(a.Entity is Group)) || (a.Entity is User && a.PropName != "Id" && a.PropName != "FullName" && a.PropName != "UserName"));
        }
    }
}
