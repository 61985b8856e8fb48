/*
 * Handles sign-in and sign-out for the account controller. Login checks the license and the
 * inputs, then hands the credentials to DoLogin, which authenticates through MemberLogin and then
 * runs GetMessage. Login records every attempt through loginLog and answers with a redirect, a
 * re-rendered Login view, or JSON when modal is set. GetMessage keeps one dated notification
 * record, commits it through SubmitData and pushes a message on a background task at most once per
 * window. Logout logs the user out, ends both the session and the forms ticket, and redirects to
 * the login page.
 */
using System;
using System.Linq;
using NHibernate;
using NHibernate.Linq;
using Brivenex.QDF.Core;
using System.Web;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using Brivenex.QDF.IDAL;
using System.Web.Security;
using MELVABEX.Models.Exceptions;
using System.Threading.Tasks;
using MELVABEX.Models;
using Common.Logging;

namespace MELVABEX.Controllers
{
    public partial class AccountController : BaseController
    {
        [AllowAnonymous, ValidateAntiForgeryToken, AllowNotAjaxRequst, HttpPost]
        public ActionResult Login(string userName, string passWord, int? modal, ICBCRMQueryFactory factory, string fromUrl = "", int? expiresDay = null)
        {
            {
                // The license check comes before input validation, so an unlicensed install
                // redirects to Install even when the credentials are empty.
                if (MELVABEX.Utils.PELVORAAnswerBase.GetLicenseState() != LicenseState.Ok)
                {
                    return RedirectToAction("Install");
                }
            }
            // Empty credentials throw rather than reaching the failure branch below, so they are
            // neither logged nor shown on the Login view.
            if (string.IsNullOrEmpty(userName))
            {
                throw new MELVABEX.Models.Exceptions.MELVABEXException("用户名不能为空");
            }
            if (string.IsNullOrEmpty(passWord))
            {
                throw new MELVABEX.Models.Exceptions.MELVABEXException("密码不能为空");
            }
            ViewBag.version = MELVABEXAppContext.Version;
            ViewBag.VersionType = MELVABEXAppContext.VersionType;
            ViewBag.VersionName = MELVABEXAppContext.VersionName;
            // DoLogin signals success with an empty string; any other value is the error text
            // shown to the user.
            string msg = DoLogin(userName, passWord, factory, expiresDay);
            ActionResult result = null;
            if (string.IsNullOrEmpty(msg))
            {
                // The session that DoLogin set up is read back here to get the user's id and name.
                var info = MELVABEXSessionManager.Identity();
                // Type 0 marks a login in loginLog, while Logout passes 1; the empty message field
                // records a success.
                loginLog(factory, 0, info.Current.Id, info.Current.UserName, "", fromUrl);
                // A request without modal gets a full-page redirect, and any modal value, even 0,
                // gets JSON.
                if (!modal.HasValue)
                    result = RedirectToAction("Index", "Index");
                else
                    result = ToJson(true, "登陆成功", "登陆失败");
            }
            else
            {
                // Failed attempts are logged with user id 0 and the typed name, since no user was
                // resolved.
                loginLog(factory, 0, 0, userName, msg, fromUrl);
                if (!modal.HasValue)
                {
                    ViewBag.loginuserName = userName;
                    ViewBag.DoLogMsg = msg;
                    // Falls back to a new OEM when the cache has no entry, so the view never gets
                    // null here.
                    ViewBag.oem = HttpRuntime.Cache["oem"] as OEM ?? new OEM();
                    result = View("Login");
                }
                else
                    result = ToJson(false, msg, "登陆失败");

            }
            return result;
        }

        [AllowAnonymous, ValidateAntiForgeryToken, HttpPost]
        public ActionResult FastLogin(string userName, string passWord, int? modal, ICBCRMQueryFactory factory, string fromUrl = "")
        {
            // No expiresDay is passed, so the default applies; the form's anti-forgery field is
            // checked as on Login.
            return this.Login(userName, passWord, modal, factory, fromUrl);
        }

        private string DoLogin(string userName, string passWord, ICBCRMQueryFactory factory, int? expiresDay)
        {
            var ip = Request.UserHostAddress;
            string msg;
            // On failure the out message is the error text; on success it is passed to Identity to
            // resolve the new session.
            bool succeed = MemberLogin.DoLogin(factory, userName, passWord, ip, out msg, null, expiresDay);
            if (!succeed)
                return msg;
            var info = MELVABEXSessionManager.Identity(msg);
            var us = info.Current;
            // A failure here is logged and swallowed, so the login still succeeds.
            try
            {
                GetMessage(factory, us);
            }
            catch (Exception ex)
            {
                MELVABEXAppContext.log.Error("更新user的信息失败,请检查mysql的chartset,确保是utf8mb4", ex);
            }
            return string.Empty;
        }
        /// <summary>
        /// Commits pending repository changes; failures are logged, not rethrown, so callers carry
        /// on.
        /// </summary>
        private void SubmitData(ICBCRMQueryFactory factory, string actDesc)
        {
            try
            {
                factory.Repository.SubmitChange();
            }
            catch (Exception ex)
            {
                MELVABEXAppContext.log.Error(string.Concat("账套[]", actDesc, "失败!"), ex);
            }
        }

        private void GetMessage(ICBCRMQueryFactory factory, User us)
        {
            var notifiType = "news";
            var module = "userlimit";
            var now = DateTime.Now;
            // Sets the window end. On a Friday i is 3, so da2 is the following Tuesday at 00:00
            // and mda is Monday at 23:59:59. On any other day mda is tomorrow at 23:59:59.
            int i = now.DayOfWeek == DayOfWeek.Friday ? 3 : 1;
            var da = now.Date;
            var da2 = da.AddDays(i + 1);
            //放到一个子线程里处理
            var mda = da2.AddSeconds(-1);
            // The record is found by type and module alone; UserId is set only when the record is
            // created.
            var noti = factory.Query<Notificationed>().FirstOrDefault(x => x.NotifiType == notifiType && x.Module == module);
            if (noti != null)
            {
                //判断是否读取过
                var la = noti.LastTime;
                // A record whose LastTime date is today or later stops here, with no save and no
                // push. A Monday login sets Tuesday 23:59:59, so Tuesday logins return here and a
                // Wednesday login pushes again.
                if (la != null)
                {
                    var newslt = la.Value.Date;
                    if (newslt.Date >= DateTime.Now.Date)
                        return;
                }
                noti.LastTime = mda;
                factory.Repository.Update(noti, "", null);
            }
            else
            {
                noti = new Notificationed();
                noti.NotifiType = notifiType;
                noti.Module = module;
                noti.UserId = us.Id;
                noti.LastTime = mda;
                factory.Repository.Save(noti, null, "");
            }

            // SubmitData swallows errors, so the push below still runs if the commit failed.
            SubmitData(factory, "保存userlimit通知数据");
            // The push runs off the request thread and sends only the user id; the continuation
            // logs the inner exception of a faulted task.
            Task.Factory.StartNew((data) =>
            {
                MsgData m = (MsgData)data;
                BPushApi.Push(PELVORAAnswerBase.GetCurFlage().CmyCode, "", m.Id.ToString());
            }, new MsgData { Id = us.Id, Name = string.IsNullOrEmpty(us.FullName) ? us.UserName : us.FullName, FindDate = mda }).ContinueWith(t =>
            {
                if (t.Exception != null)
                    MELVABEXAppContext.log.Error("3.25劳动节北京站服务填报消息提示", t.Exception.InnerException);
            });
        }

        /// <summary>
        /// Uses a cookie in place of the database record: while lastst exists the push is skipped,
        /// and a new cookie expires at 07:00 the next day.
        /// </summary>
        private void GetMessage2(User us)
        {
            //检查cookie
            if (HttpContext.Request.Cookies["lastst"] == null)
            {
                var now = DateTime.Now.AddDays(1);
                var ck = new System.Web.HttpCookie("lastst");
                ck.HttpOnly = true;
                ck.Value = " 7:0:00";
                ck.Expires = new DateTime(now.Year, now.Month, now.Day, 7, 0, 0);
                HttpContext.Response.Cookies.Add(ck);

                Task.Factory.StartNew((data) =>
                {
                    MsgData m = (MsgData)data;
                    BPushApi.Push(PELVORAAnswerBase.GetCurFlage().CmyCode, "", m.Id.ToString());
                }, new MsgData { Id = us.Id, Name = string.IsNullOrEmpty(us.FullName) ? us.UserName : us.FullName }).ContinueWith(t =>
                {
                    if (t.Exception != null)
                        MELVABEXAppContext.log.Error("初始化数据有误", t.Exception.InnerException);
                });
            }

        }

        [AllowNotAjaxRequst, HttpGet]
        public ActionResult Logout(ICBCRMQueryFactory factory, MemberShip memberShip)
        {
            // The cast requires the member's Current to be a User.
            var us = (User)memberShip.Current;
            loginLog(factory, 1, us.Id, us.UserName, "", "");
            // Ends the session: its token leaves the server cache and its cookie expires.
            MELVABEXSessionManager.SignOut();
            // Also clears the forms-authentication ticket, so both sign-in mechanisms are ended
            // before the redirect.
            FormsAuthentication.SignOut();
            return RedirectToAction("Login", "Account");
        }
    }
}
