using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web.Mvc;
using MELVABEX.Models;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using System.Linq.Expressions;
using Brivenex.Uid;
using Spring.Context;
using ActiveUp.Net.Mail;
using MELVABEX.Models.AuthorityEnum;
using MELVABEX.Utility;
using System.IO;
using Brivenex.QDF;
using Brivenex.QDF.Mechanism;
using System.Data;
using Brivenex.QDF.Core;
using MELVABEX.Models.Enum;
using MELVABEX.Utility.GeTui;
using MELVABEX.Utility.Sms;
using MELVABEX.Utility.Wechat;
using MELVABEX.Utils.AppApi;
using MELVABEX.Utils.Kqxt;
using MELVABEX.Utils.Wechat;
using MELVABEX.Utils.Wechat.Enum;
using MELVABEX.Utils.Wechat.Message;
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

        [SysLogFilter("解除用户手机App绑定", UserOpType.Name.Edit)]
        [AcceptVerbs(HttpVerbs.Post)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult UnBindAppUser(ICBCRMQueryFactory factory,MemberShip memberShip, long uid, string sn)
        {
            User curUser = factory.Create<User>(false, null).FirstOrDefault((User m) => m.Id == uid);
            if (curUser == null || curUser.DeviceSnList.Count == 0)
            {
                return ToJson(false, "用户标识错误，无法完成解绑操作", "", null, null);
            }

            if (string.IsNullOrEmpty(curUser.OpenId))
            {
                return ToJson(false, "暂无权限", "", null, null);
            }

            if (!curUser.DeviceSnList.ContainsKey(sn))
            {
                return ToJson(false, "解除app已启用的功能失败，解除绑定操作无法执行", "", null, null);
            }

            curUser.DeviceSnList.Remove(sn);

            if (curUser.DeviceSnList.Count == 0)
            {
                var answer = PELVORAAnswerBase.Create(true);
                String rsJsonStr = marstAllOpenServiceFollow(answer, curUser.OpenId);
                if (rsJsonStr != "10000")
                {
                    return ToJson(false, rsJsonStr, "", null, null);
                }
            }

            factory.MELVABEXUpdate(curUser, "", null);
            CBCRMWCApi.CloseConnect(curUser.Id);
            return ToJson(true, "解除绑定成功", "", null, null);
        }

        /// <summary>
        /// 查看组织架构
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        [SysLogFilter("查看组织架构", UserOpType.Name.View)]
        [HttpGet]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult Organization(long? groupId, ICBCRMQueryFactory factory, MemberShip memberShip)
        {
            if (checkSettingAuth(memberShip, 9040100L))
            {
                long postCode = 100097L;
                var posts = factory.Create<DictionaryData>(false, null).Where(d => d.DictionaryId == postCode).ToList();
                var groups = GetCurrMemberShipGroupPostUsers(groupId, factory, 9040100L, memberShip);
                if (hbs == null)
                {
                    hbs = heb;
                }
                return ToJson(true, "", "", new { groups = groups, posts = posts }, hbs);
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
        [SysLogFilter("查看部门", UserOpType.Name.View)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult GetGroup(ICBCRMQueryFactory factory, Group group, long id)
        {
            var emp = factory.Create<User>(false, null).Where(m => m.InRecycleBin == false).ToList();
            return ToJson(true, "", "", group, (e) =>
            {
                if (e.Data is Group)
                {
                    var data = (Group)e.Data;
                    data.Emps = emp.Where(em => em.Groups.Contains(data.Id))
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
        [SysLogFilter("新增部门", UserOpType.Name.Add)]
        public ActionResult AddGroup(MemberShip memberShip, Group group)
        {
            if (checkSettingAuth(memberShip, 9040102L))
            {
                AddEntity(group, null);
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
        [SysLogFilter("编辑部门", UserOpType.Name.Edit)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        public ActionResult EditGroup(MemberShip memberShip, Group group, long id)
        {
            if (checkSettingAuth(memberShip, 9040103L))
            {
                UpdateGroup(group);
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
        [SysLogFilter("删除部门", UserOpType.Name.Edit)]
        [IgnoreValidateFilter]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult GroupToRecycleBin(MemberShip memberShip, Group group, long id)
        {
            if (checkSettingAuth(memberShip, 9040104L))
            {
                GroupToBin(group);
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
		[SysLogFilter("删除部门", UserOpType.Name.Edit)]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ActionResult DelGroup(MemberShip memberShip, Group group, long id)
        {
            if (checkSettingAuth(memberShip, 9040104L))
            {
                DeleteGroup(group);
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
                    e.ignoreProps = ignoreProps;
                });
        }

        /// <summary>
        /// 添加角色
        /// </summary>
        /// <param name="role"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        [SysLogFilter("新增角色", UserOpType.Name.Add)]
        public ActionResult AddRole(MemberShip memberShip, Role role)
        {
            if (checkSettingAuth(memberShip, 9050002L))
            {
                if (ExistsRole(role))
                {
                    return ToJson(false, "角色已经存在", "", null, null);
                }

                AddEntity(role, null);
                return ToJson(true, "新增角色成功", "", null, null);
            }
            else
            {
                return ToJson(false, "无权限", "", null, null);
            }
        }
        #endregion 


    }
}
