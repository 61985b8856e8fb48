/*
 * Serves the settings endpoints for departments, roles and a user's app device bindings, each
 * answering with a JSON result built by ToJson from a success flag and a message. Every action
 * except GetGroup and Roles first passes checkSettingAuth with a numeric resource code and stops
 * with a failure message when it refuses. Reads leave out records whose InRecycleBin flag is set,
 * so GroupToRecycleBin hides a department from these lists while DelGroup calls Delete on it.
 * AddGroup builds a department's Parents id chain and Path name chain from its parent, and the
 * private helpers back the role-name check and the department list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web.Mvc;
using MELVABEX.Models;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using System.Linq.Expressions;
using Spring.Context;
using MELVABEX.Utility;
using System.IO;
using Brivenex.QDF;
using System.Data;
using Brivenex.QDF.Core;
using Newtonsoft.Json;
using NPOI.HSSF.Util;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 设置项控制器，写组织架构和用户信息类的设置项接口
    /// </summary>
    public partial class SettingsController : BaseController
    {
        #region 组织架构

        [SysLogFilter("解除用户手机App绑定", 0)]
        [AcceptVerbs(HttpVerbs.Post)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult UnBindAppUser(ICBCRMQueryFactory factory,MemberShip memberShip, long uid, string sn)
        {
            // The same resource code 9040103 also guards EditGroup, so a user allowed to edit
            // departments can unbind devices too.
            if (!checkSettingAuth(memberShip, 9040103L))
            {
                return ToJson(false, "无权限", "", null, null);
            }

            User curUser = factory.Create<User>(false, null).FirstOrDefault((User m) => m.Id == uid);
            // DeviceSnList is keyed by device serial number; a user with no entries has nothing to
            // unbind, so an empty list fails the same way as an unknown id.
            if (curUser == null || curUser.DeviceSnList.Count == 0)
            {
                return ToJson(false, "用户标识错误，无法完成解绑操作", "", null, null);
            }

            // The OpenId is needed for the external unbind call below, so a user without one is
            // refused before anything is changed.
            if (string.IsNullOrEmpty(curUser.OpenId))
            {
                return ToJson(false, "暂无权限", "", null, null);
            }

            if (!curUser.DeviceSnList.ContainsKey(sn))
            {
                return ToJson(false, "解除app已启用的功能失败，解除绑定操作无法执行", "", null, null);
            }

            // The serial is removed before the count check, so removing the last device is what
            // triggers the app-side unbind; the change reaches storage only through the Update and
            // SubmitChange below.
            curUser.DeviceSnList.Remove(sn);

            if (curUser.DeviceSnList.Count == 0)
            {
                // The app account is unbound by OpenId only once no device is left. Any reply
                // other than exactly "10000" is sent back as the failure message, returning before
                // the user record is updated.
                var answer = PELVORAAnswerBase.Create(true);
                String rsJsonStr = answer.UnBindAppUser(curUser.OpenId);
                if (rsJsonStr != "10000")
                {
                    return ToJson(false, rsJsonStr, "", null, null);
                }
            }

            // Saving follows the external call, and the user's membership cache is dropped after
            // the save so a later request does not keep working from the cached device list.
            factory.Repository.Update(curUser, "", null);
            factory.Repository.SubmitChange();
            MELVABEXSessionManager.RemoveMemberShipCache(curUser.Id);
            return ToJson(true, "解除绑定成功", "", null, null);
        }

        /// <summary>
        /// 查看组织架构
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        [SysLogFilter("查看组织架构", 1)]
        [HttpGet]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult Organization(long? groupId, ICBCRMQueryFactory factory, MemberShip memberShip)
        {
            if (checkSettingAuth(memberShip, 9040100L))
            {
                long postCode = 100097L;
                // Posts are the entries of dictionary 100097, sent together with the departments
                // so the client gets both in one response.
                var posts = factory.Create<DictionaryData>(false, null).Where(d => d.DictionaryId == postCode).ToList();
                var groups = GetCurrMemberShipGroupPostUsers(groupId, factory, 9040100L, memberShip);
                return ToJson(true, "", "", new { groups = groups, posts = posts }, ParseAddByAction);
            }
            else
            {
                return ToJson(false, "无权限操作", "", null, null);

            }
        }

        /// <summary>
        /// 查看部门
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet]
        [IgnoreValidateFilter]
        [SysLogFilter("查看部门", 1)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult GetGroup(ICBCRMQueryFactory factory, Group group, long id)
        {
            // No permission check here. Every user outside the recycle bin is loaded once and then
            // matched to the department in the callback, so the member list costs a single query.
            var emp = factory.Create<User>(false, null).Where(m => m.InRecycleBin == false).ToList();
            return ToJson(true, "", "", group, (e) =>
            {
                // Emps is filled only when the parsed data is a Group; a user counts as a member
                // when any of their Groups has this department's id, and appears as an object with
                // id, name and nick.
                if (e.Data is Group)
                {
                    var data = (Group)e.Data;
                    data.Emps = emp.Where(em => em.Groups.Any(g => g.Id == data.Id))
                                            .Select(em => new { id = em.Id, name = em.Name, nick = em.Nick })
                                            .Cast<dynamic>().ToList();
                }
            });
        }

        /// <summary>
        /// 添加部门
        /// </summary>
        /// <param name="group"></param>
        /// <returns></returns>
        [HttpPost]
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SysLogFilter("新增部门", 0)]
        public ActionResult AddGroup(MemberShip memberShip, Group group)
        {
            if (checkSettingAuth(memberShip, 9040102L))
            {
                // Its line of departments from the top down to itself (ids) and their names, as the HR lists read them.
                var parent = group.ParentId.HasValue ? MELVABEXAppContext.GetQueryFactory().NRepository.FindById(typeof(Group), group.ParentId.Value) as Group : null;
                // A ParentId whose lookup finds nothing, or finds something that is not a Group,
                // leaves parent null, so the department is saved as a top-level one. ToList copies
                // the parent's Parents, so adding the new id below leaves the parent's list
                // untouched.
                group.Parents = parent == null ? new List<long>() : parent.Parents.ToList();
                group.Path = parent == null ? group.Name : parent.Path + " > " + group.Name;
                CreateBasic(group, null);
                // The department's own id is appended only after CreateBasic, and the second
                // Update stores it. Example: a parent with Parents [1] and Path "HQ", plus a new
                // group "Sales" whose Id is 7 after CreateBasic, ends with Parents [1, 7] and Path
                // "HQ > Sales".
                group.Parents.Add(group.Id);
                MELVABEXAppContext.GetQueryFactory().NRepository.Update(group);
                return ToJson(true, "新增部门成功", "", null, null);
            }
            else
            {
                return ToJson(false, "无权限", "", null, null);
            }
        }

        /// <summary>
        /// 编辑部门
        /// </summary>
        /// <param name="group"></param>
        /// <returns></returns>
        [SysLogFilter("编辑部门", 0)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        public ActionResult EditGroup(MemberShip memberShip, Group group, long id)
        {
            if (checkSettingAuth(memberShip, 9040103L))
            {
                // Update saves the bound group as it stands; Parents and Path are not rebuilt
                // here, so a rename or a new ParentId keeps the chains that AddGroup stored.
                group.Update();
                return ToJson(true, "编辑部门成功", "", null, null);
            }
            else
            {
                return ToJson(false, "无权限", "", null, null);
            }
        }

        /// <summary>
        /// 删除部门到回收站
        /// </summary>
        /// <param name="group"></param>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("删除部门", 0)]
        [IgnoreValidateFilter]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult GroupToRecycleBin(MemberShip memberShip, Group group, long id)
        {
            if (checkSettingAuth(memberShip, 9040104L))
            {
                // Soft delete: the flag hides the department from every list that filters on
                // InRecycleBin, while the record itself stays in storage.
                group.InRecycleBin = true; group.Update();
                return ToJson(true, "删除部门成功", "", null, null);
            }
            else
            {
                return ToJson(false, "无权限", "", null, null);
            }
        }

		/// <summary>
		/// 删除部门
		/// </summary>
		/// <param name="group"></param>
		/// <returns></returns>
		[IgnoreValidateFilter]
		[HttpPost]
		[SysLogFilter("删除部门", 0)]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ActionResult DelGroup(MemberShip memberShip, Group group, long id)
        {
            if (checkSettingAuth(memberShip, 9040104L))
            {
                // Unlike GroupToRecycleBin, this calls Delete on the entity, under the same
                // resource code 9040104.
                group.Delete();
                return ToJson(true, "删除部门成功", "", null, null);
            }
            else
            {
                return ToJson(false, "无权限", "", null, null);
            }
        }
        #endregion


        #region 账户管理
        /// <summary>
        /// 获取角色列表
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult Roles(ICBCRMQueryFactory factory)
        {
            // No permission check here; roles in the recycle bin are left out.
            List<Role> roles = factory.Create<Role>(false, null).Where(r => r.InRecycleBin == false).ToList();
            HashSet<String> ignoreProps = new HashSet<String>(){
                        "AuthPaths",
                        "AuthPathsString",
                        "CreatorUserName",
                        "CreateUserId",
                        "CreateTime",
                        "Key", 
                        "EditorUserName", 
                        "EditUserId", 
                        "EditTime"
                    };
            return ToJson(true, "", "", roles,
                (e) =>
                {
                    // Each property whose name is in ignoreProps is marked Handled, which skips
                    // the parser's own output for those audit and auth-path fields.
                    // ParseAddByAction then runs on the same parse event.
                    e.OnParseProp += (s, a) => { if (ignoreProps.Contains(a.PropName)) a.Handled = true; };
                    ParseAddByAction(e);

                });
        }

        /// <summary>
        /// 添加角色
        /// </summary>
        /// <param name="role"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        [SysLogFilter("新增角色", 0)]
        public ActionResult AddRole(MemberShip memberShip, Role role)
        {
            if (checkSettingAuth(memberShip, 9050002L))
            {
                // The name is checked against saved roles before CreateBasic, so a second role
                // with the same name is refused.
                if (ExistsRole(MELVABEXAppContext.GetQueryFactory(), role))
                {
                    return ToJson(false, "角色已经存在", "", null, null);
                }

                CreateBasic(role, null);
                return ToJson(true, "新增角色成功", "", null, null);
            }
            else
            {
                return ToJson(false, "无权限", "", null, null);
            }
        }
        #endregion 

        /// <summary>A role of the same name, other than this one, is already kept (outside the recycle bin).</summary>
        private bool ExistsRole(ICBCRMQueryFactory factory, Role role)
        {
            string name = role.Name;
            long id = role.Id;
            // Name and id are copied into locals so the query captures plain values rather than
            // the role object. Excluding the role's own id lets an existing role pass with its
            // current name, and roles in the recycle bin never count, so their names can be
            // reused.
            return factory.Create<Role>().Where(r => r.Name == name && r.InRecycleBin == false && r.Id != id).FirstOrDefault() != null;
        }

        /// <summary>
        /// The departments under groupId (the department itself and its direct children; every
        /// department when no id is given), outside the recycle bin, with their posts.
        /// </summary>
        private List<Group> GetCurrMemberShipGroupPostUsers(long? groupId, ICBCRMQueryFactory factory, long resourceId, MemberShip memberShip)
        {
            // The department filter runs in memory: the LINQ provider can't translate the id or
            // nullable parent comparison joined by ||.
            var groups = factory.Create<Group>().Where(g => g.InRecycleBin == false).ToList();
            // An id of 0 is treated like no id, so both return every department outside the
            // recycle bin.
            if (groupId.HasValue && groupId.Value != 0)
            {
                long gid = groupId.Value;
                // Example: groupId 5 keeps department 5 and those with ParentId 5, while a
                // department whose parent is one of those children is left out.
                groups = groups.Where(g => g.Id == gid || g.ParentId == gid).ToList();
            }
            return groups;
        }
    }
}

