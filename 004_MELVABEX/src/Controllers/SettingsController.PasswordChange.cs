/*
 * Handles a signed-in user's password change and checks a user record for duplicate data.
 * ChangePwd validates the three inputs in a fixed order and combines the user name with each
 * password. It compares the old password with the session member and then with the stored User
 * row. Only then does it save the new value and clear the member's cached membership.
 * validUserInfo returns false with a message at the first conflict it finds, and shares no state
 * with ChangePwd.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using NHibernate.Util;
using System.Linq.Expressions;
using System.IO;
using MELVABEX.Utility;

namespace MELVABEX.Controllers
{
    public partial class SettingsController : BaseController
    {
        [SysLogFilter("修改登录密码", 0)]
        public ActionResult ChangePwd(string originalPwd, string newPwd, string comfirmPwd, ICBCRMQueryFactory factory, MemberShip curr) {
            // success first means "inputs passed validation", and later becomes the final result
            // returned with msg.
            var success = false;
            var msg = "";
            User user = null;
            // Only the first failing check sets msg, so with every field filled in and newPwd
            // equal to originalPwd, the "same as original" message wins even if comfirmPwd
            // differs.
            if (string.IsNullOrEmpty(originalPwd))
            {
                msg = "原密码不能为空";
            }
            else if (string.IsNullOrEmpty(newPwd))
            {
                msg = "新密码不能为空";
            }
            else if (string.IsNullOrEmpty(comfirmPwd))
            {
                msg = "确认密码不能为空";
            }
            else if (newPwd == originalPwd)
            {
                msg = "新密码不能与原密码相同";
            }
            else if (newPwd != comfirmPwd)
            {
                msg = "两次输入的密码不一致";
            }
            else
            {
                success = true;
            }
            if (success)
            {
                originalPwd = CommonMethod.CombinePassword(curr.Current.UserName, originalPwd); //转成明文输入
                newPwd = CommonMethod.CombinePassword(curr.Current.UserName, newPwd); //转成明文输入
                // After combining, both comparisons work on combined values, so the stored
                // Password must be held in that same combined form.
                if (curr.Current.Password != originalPwd)
                {
                    msg = "原密码输入错误";
                    success = false;
                }
                else
                {
                    var userName = curr.Current.UserName;
                    // The name is copied to a local so the query captures a plain string, and rows
                    // in the recycle bin are ignored.
                    user = factory.Create<User>().Where(p => p.UserName == userName && p.InRecycleBin == false).FirstOrDefault();
                    if (null == user)
                    {
                        return ToJson(false, "当前登录账户无效");
                    }
                    // This repeats the password check against the stored row rather than only the
                    // session copy.
                    if (originalPwd != user.Password)
                    {
                        return ToJson(false, "原密码输入错误");
                    }
                    user.Password = newPwd;
                    factory.Repository.Update(user, "", null);
                    factory.Repository.SubmitChange();
                    // This runs only after SubmitChange, once the new password has been saved.
                    MELVABEXSessionManager.RemoveMemberShipCache(curr.Current.Id);
                    success = true;
                    msg = "修改成功";
                }
            }
            return ToJson(success, msg);
        }

        /// <summary>
        /// An id greater than zero marks an existing user who is left out of their own duplicate
        /// checks, while zero or less means a new user.
        /// </summary>
        private bool validUserInfo(ICBCRMQueryFactory factory, User user, out string msg) {
            IQueryable<User> other;
            int count;
            var info = new { userName = user.UserName, phone = user.Phone, id = user.Id };
            other = factory.Query<User>();
            other = other.Where(p => p.UserName == info.userName && p.InRecycleBin == false);
            if (info.id > 0)
            {
                // For example, editing user 5 without changing the name does not clash with user
                // 5's own row.
                other = other.Where(p => p.Id != info.id);
            }
            count = other.Count();
            if (count > 0)
            {
                msg = "登录账户重复";
                return false;
            }
            if (info.id > 0)
            {
                var sql = string.Format("select count(1) cnt from tb_user where id<>{0}", info.id);
                dynamic entity = factory.NRepository.Find(sql).Tables[0].Rows.Cast<System.Data.DataRow>().FirstOrDefault();

                string oldPhone = entity[0];
                string result = entity[1];
                if (!string.IsNullOrEmpty(result) && oldPhone != user.Phone)
                {
                    msg = "用户名该拥有姓名已存在";
                    return false;
                }
            }
            // An empty phone skips the phone check, and the query is rebuilt from factory.Query so
            // the earlier user name filter does not carry over.
            if (!string.IsNullOrEmpty(info.phone))
            {
                other = factory.Query<User>();
                other = other.Where(p => p.Phone == info.phone && p.InRecycleBin == false);
                if (info.id > 0)
                {
                    other = other.Where(p => p.Id != info.id);
                }
                count = other.Count();
                if (count > 0)
                {
                    msg = "该手机号已存在，无法添加";
                    return false;
                }
            }

            // The out parameter must be set on every return path, so success leaves it empty.
            msg = "";
            return true;
        }
    }
}
