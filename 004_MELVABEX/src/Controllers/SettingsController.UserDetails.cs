/*
 * Serves the user settings endpoints: viewing a user, viewing the logged-in user, soft-deleting a
 * user and batch adding or removing users from the contact list. The read endpoints load a User
 * through the query factory. They pass it to _initUser, which fills in display fields, and then
 * serialize it with ToJson and the callback built by parseUserAction. The write endpoints check
 * MemberShip permissions first, then change and save the entities. They then clear the cached
 * memberships of the affected ids so later requests see the change.
 */
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.LinqToHqlProvider;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    public partial class SettingsController : BaseController
    {
        [SysLogFilter("查看用户", 0)]
        [HttpGet]
        public ActionResult GetUser(ICBCRMQueryFactory factory, MemberShip memberShip, long id)
        {
            User user = null;
            // Role is fetched with the user so that it is part of the returned user; if no user
            // matches, a null user goes through _initUser unchanged.
            user = factory.Query<User>().Fetch(x => x.Role).FirstOrDefault(x => x.Id == id);
            _initUser(factory, user);
            return ToJson(true, "", "", user, parseUserAction(memberShip));

        }

        private Action<SysActionResult> parseUserAction(MemberShip memberShip)
        {
            // The returned callback receives the SysActionResult that ToJson builds, and adds the
            // standard add-by actions plus, when task assignment is enabled, a flag from the
            // current member's authorization.
            return x =>
            {
                ParseAddByAction(x);
                if (Golbal.GConfig.IsExtTaskAssign)

                {
                    x.RegCustomAction("CanTaskAssgin", memberShip.HasAuthorize(9060003));
                }
            };
        }
        //检查信息
        private void _initUser(ICBCRMQueryFactory factory, User entity)
        {
            Post post;

            // Returns at once for a missing user so GetUser can still answer with a null user.
            if (entity == null)
                return;

            if (entity.Group == null)
            {
                // A placeholder group with Id 0 keeps callers that read entity.Group from meeting
                // null.
                entity.Group = new Group { Id = 0, Name = "" };
            }

            // The post lookup runs only when there is a position id and no stored name; a stored
            // name is kept even if the post was renamed.
            if (entity.PositionId > 0 && string.IsNullOrEmpty(entity.PositionName))
            {
                var pid = entity.PositionId;
                post = factory.Query<Post>().FirstOrDefault(x => x.Id == pid);
                if (post != null)
                {
                    entity.PositionName = post.Name;
                }
            }

            var uid = entity.Id;
            // The archive is matched by its DepartmentId equalling the user's Id; recycled
            // archives are skipped, and with no match the user keeps its own name and birthday.
            var employee = factory.Query<EmployeeArchive>().FirstOrDefault(x => x.DepartmentId == uid && x.InRecycleBin == false);
            if (employee == null)
                return;

            entity.Name = employee.Name;
            entity.Birthday = employee.Birthday;
            entity.ArchiveId = employee.Id;
        }

        [SysLogFilter("删除用户", 0)]
        [IgnoreValidateFilter]
        public ActionResult UsersDelete(User model, MemberShip memberShip, long id)
        {
            // The checks run in order: inner users need a super admin, then the caller must be
            // logged in with delete permission, then may not delete their own account.
            if (model.IsInnerUser && !memberShip.IsSuperAdmin)//内部用户只允许系统管理员删除
            {
                return ToJson(false, "操作失败", "");
            }
            else if (memberShip.Current == null || !memberShip.HasAuthorize(9060004))
            {
                return ToJson(false, "操作失败", "");
            }
            else if (model.Id == memberShip.Current.Id)
            {
                return ToJson(false, "不能删除自己", "");
            }

            // A soft delete: for example "admin" becomes "admin_deleted" and the row stays in the
            // recycle bin.
            model.UserName = model.UserName + "_deleted";
            model.InRecycleBin = true;
            // Clearing OpenId and UnionId detaches the deleted account from its external login.
            if (!string.IsNullOrEmpty(model.OpenId))
            {
                model.OpenId = null;
                model.UnionId = null;
            }
            model.Update();
            // Drops the cached membership of the deleted id so it is not served from cache
            // afterwards.
            MELVABEXSessionManager.RemoveMemberShipCache(id);

            return ToJson(true, "成功", "");
        }
        /// <summary>
        /// 添加/移出通讯录
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("批量加入、移出通讯录", 0)]
        [IgnoreValidateFilter]
        public ActionResult SetContact(User model, MemberShip memberShip, List<long> ids, bool act)
        {
            if (memberShip.Current.IsTryAccount || !memberShip.HasAuthorize(9060003))
            {
                return ToJson(false, "操作失败", "");
            }
            string actDes;
            if (act)
            {
                actDes = "加入";
            }
            else
            {
                actDes = "移出";
            }

            // A null list and an empty list both end in the same failure message.
            if (ids == null)
            {
                return ToJson(false, "操作失败：通讯录" + actDes + "失败,请至少选择一个用户", "");
            }

            if (ids.Count > 0)
            {

                model.SetContact(ids, act);
                // Cached memberships of every changed user are dropped so their contact status is
                // reloaded.
                MELVABEXSessionManager.RemoveMemberShipCache(ids);
                return ToJson(true, "操作成功：通讯录" + actDes + "成功", "");
            }
            else
            {
                return ToJson(false, "操作失败：通讯录" + actDes + "失败,请至少选择一个用户", "");
            }

        }

        [SysLogFilter("获取当前登录用户信息", 0)]
        [HttpGet]
        public ActionResult GetLoginUserInfo(ICBCRMQueryFactory factory, MemberShip memberShip)
        {
            User user = null;
            EmployeeArchive employee = null;

            var uid = memberShip.Current.Id;

            user = factory.Query<User>().FirstOrDefault(x => x.Id == uid);
            if (user == null)
            {
                return ToJson(false, "", "");
            }
            _initUser(factory, user);
            // Unlike the lookup in _initUser, this query does not filter out recycled archives, so
            // Employee may be an archive that _initUser skipped.
            employee = factory.Query<EmployeeArchive>().FirstOrDefault(x => x.DepartmentId == uid);
            var result = new { User = user, Employee = employee };
            return ToJson(true, "", "", result, parseUserAction(memberShip));


        }

    }
}
