/*
 * Handles mobile sign-in, sign-out and the chat account that goes with each user. Login checks
 * credentials through MemberLogin.DoLogin, which hands back a session tag. On a user's first login
 * it also registers a remote chat account. CreateEasemobUser returns the stored chat credentials,
 * or creates them when none exist. Both of these use createEasemobUser, which only changes the
 * in-memory User; each caller must then call Repository.Update and SubmitChange to store the
 * result. LoginAfter records the device's push channel id, and Logout clears it before ending the
 * forms-authentication session.
 */
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.Core;
using Spring.Context;
using Spring.Context.Support;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using System.Net;
using System.IO;

namespace MELVABEX.Controllers
{
    public partial class MobileController : BaseController
    {
        /// <summary>
        /// 在移动端提供接口，把在web端登录的用户在环信端也给登陆
        /// </summary>
        /// <returns></returns>
        public ActionResult CreateEasemobUser(ICBCRMQueryFactory factory, MemberShip memberShip, long id)
        {
            HttpStatusCode code;
            // Users in the recycle bin are excluded, so asking for a recycled id gets the "user
            // does not exist" reply.
            User u = factory.Query<User>(false)
                    .Where(a => a.Id == id && a.InRecycleBin== false)
                    .FirstOrDefault();
            if (u == null)
            {
                return ToJson(false, "该用户不存在！", null);
            }
            //检查是操作是否成功
            if (u.IsLocked())
            {
                return ToJson(false, "在设置密码处理实体的过程中出错！", null);
            }
            // The account and its password are handed only to the user it belongs to.
            if (u.Id != memberShip.Current.Id)
            {
                return ToJson(false, "你没有权限", null);
            }
            //已注册环信，直接返回
            if (!string.IsNullOrEmpty(u.EasemobUser))
            {
                var existing = new
                {
                    uid = id,
                    easemobUser = u.EasemobUser,
                    easemobPassword = u.EasemobPassword
                };
                return ToJson(true, "该用户已在移动端创建！", "200", existing);
            }
            // The helper writes the new name and password onto u only when the status is OK, so
            // saving happens only in that branch.
            code = createEasemobUser(u);
            if (code == HttpStatusCode.OK)
            {
                //保存用户到指定数据表中
                factory.Repository.Update(u, "", null);
                factory.Repository.SubmitChange();
            }

            else if (code != HttpStatusCode.OK)
            {
                // The status appears both by name and by number, for example "BadRequest(400)".
                return ToJson(false, string.Format("在移动端创建用户登录异常Code:{0}({1})！", code, (int)code), null);
            }
            var v = new
            {
                uid = id,
                code = code,
                easemobUser = u.EasemobUser,
                easemobPassword = u.EasemobPassword
            };
           return ToJson(true, "在移动端创建用户登录成功！", "200", v);
        }
        private HttpStatusCode createEasemobUser(User u)
        {
            var token = EasemobApi.Token;
            string prefix = WebConfigHelper.Get("EasemobUserPrefix");
            if (string.IsNullOrEmpty(prefix))
            {
                prefix = "crm";
            }
            // With no prefix configured, user 42 gets the account name "crm_42".
            string easemobUser = string.Format("{0}_{1}", prefix, u.Id);
            int number;
            using (var rng = new RNGCryptoServiceProvider())
            {
                byte[] bytes = new byte[4];
                rng.GetBytes(bytes);
                // The remainder of the random 32-bit value by 90000 lies in 0..89999, so the
                // number is always five digits, from 10000 to 99999. For example, 123456 gives
                // 33456, which becomes 43456.
                number = 10000 + (int)(BitConverter.ToUInt32(bytes, 0) % 90000);
            }
            // For "crm_42" and 43456 the password is "crm_4243456".
            string easemobPassword = easemobUser + number.ToString();
            MELVABEXAppContext.log.Info("在移动端创建环信用户:" + easemobUser);

            HttpStatusCode st;
            // If the remote account already exists but its name was never saved here, its password
            // is reset, so the remote password matches the one about to be stored.
            if (EasemobApi.ExistUser(easemobUser))
            {
                st = EasemobApi.UpdatePassword(easemobUser, easemobPassword);
                MELVABEXAppContext.log.Info("在移动端重置环信用户密码:" + st + "(" + (int)st + ")");
            }
            else
            {
                st = EasemobApi.CreateUser(easemobUser, easemobPassword, u.Name);
                MELVABEXAppContext.log.Info("在移动端创建环信用户:" + st + "(" + (int)st + ")");
            }

            var seccess = st == HttpStatusCode.OK;
            if (seccess)
            {
                u.EasemobUser = easemobUser;
                u.EasemobPassword = easemobPassword;
                // The cached membership for this user is dropped, so the next lookup reads the new
                // chat fields.
                MELVABEXSessionManager.RemoveMemberShipCache(u.Id);
            }
            return st;
        }


        /// <summary>
        /// 在PC与移动两端同时登陆的，PC与移动终端都会被强制退出
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="passWord"></param>
        /// <returns></returns>
        [HttpPost, AllowAnonymous, SysLogFilter("用移动端登录")]
        public ActionResult Login (string userName, string passWord, ICBCRMQueryFactory factory)
        {
            string tag = string.Empty;
            // The check runs before trimming, so input made only of spaces passes here and reaches
            // DoLogin as an empty string.
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(passWord))
            {
                return ToJson(false, "用户名或密码为空！", null);
            }
            userName = userName.Trim();
            passWord = passWord.Trim();
            string ip = Request.UserHostAddress;
            // The tag comes back through the out parameter. On success it is the key passed to
            // Identity; on failure it is sent back as the error message.
            var isSuccess = MemberLogin.DoLogin(factory, userName, passWord, ip, out tag, HDeviceSn);
            if (isSuccess)
            {
                MemberShip user = MELVABEXSessionManager.Identity(tag);
                if (user == null)
                {
                    return ToJson(false, "获取登录用户信息失败！", null);
                }
                long uid = user.Current.Id;
                // The chat account is created at first login. Any exception is only logged, so
                // login still succeeds without it.
                if (string.IsNullOrEmpty(user.Current.EasemobUser))
                {
                    try
                    {
                        User u = factory.Create<User>().Where(a => a.Id == uid).FirstOrDefault();
                        if (u != null)
                        {
                            // u changes only if the remote call returned OK; otherwise the update
                            // stores it unchanged.
                            createEasemobUser(u);
                            factory.Repository.Update(u, "", null);
                            factory.Repository.SubmitChange();
                        }
                    }
                    catch (Exception ex)
                    {
                        MELVABEXAppContext.log.Error("Login出错", ex);
                    }
                }
                var v = new
                {
                    uid = uid,
                    tag = tag
                };
                // The tag is sent both as the message and inside the data object.
                return ToJson(true, tag, "200", v);
            }
            return ToJson(false, tag, null);
        }

        [HttpPost]
        public ActionResult LoginAfter(ICBCRMQueryFactory factory, MemberShip memberShip,string PushChannelId)
        {
            // A new value replaces any earlier push channel id. The reply is a success even when
            // no user is found.
            User u = factory.Create<User>()
                .Where(a => a.Id == memberShip.Current.Id)
            .FirstOrDefault();
            if (u != null)
            {
                u.PushChannelId = PushChannelId;
                factory.Repository.Update(u, "", null);
                factory.Repository.SubmitChange();
            }
            return ToJson(true, "", null);
        }



        /// <summary>
        /// 退出系统
        /// </summary>
        /// <param name="factory"></param>
        /// <returns></returns>
        [HttpGet, SysLogFilter("退出系统")]
        public ActionResult Logout (ICBCRMQueryFactory factory, MemberShip memberShip)
        {
            User loginUser = factory.Create<User>()
                .Where(a => a.Id == memberShip.Current.Id)
                .FirstOrDefault();
            // The database is written only when there is a channel id to clear.
            if (loginUser != null && !string.IsNullOrEmpty(loginUser.PushChannelId))
            {
                loginUser.PushChannelId = null;
                factory.Repository.Update(loginUser, "", null);
                factory.Repository.SubmitChange();
            }
            // The stored push id is cleared before the forms-authentication cookie is removed.
            FormsAuthentication.SignOut();
            return ToJson(true, "退出成功！", null);
        }
    }
}
