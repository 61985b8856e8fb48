/*
 * Handles the mobile client's anonymous two-step password reset by SMS. ForgetPwdSmsSend finds a
 * user by name who is not in the recycle bin, checks that the account is not locked and that the
 * phone matches the stored mobile, then sends a code. ForgetPwdSmsVerify repeats those checks,
 * verifies the code and stores the new password. Both pick the SMS device from the request's
 * client model. The file also writes login log entries, returns global site settings, and returns
 * or creates the current user's app config. Every reply goes through ToJson with "200", even on
 * failure, so callers must read the success flag.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Utils;
using System.Linq.Expressions;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using System.Web.Security;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using System.IO;
using NHibernate.Transform;
using System.Data;
using MELVABEX.Utils.SmsVerify;
using Microsoft.CSharp.RuntimeBinder;

namespace MELVABEX.Controllers
{
	public partial class MobileController : BaseController
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SysLogFilter("忘记密码，用短信验证码重置密码", 0)]
		[AllowAnonymous, HttpPost]
		public ActionResult ForgetPwdSmsVerify(ICBCRMQueryFactory factory, string phone, string code, string userName, string newPassword, string newPassword2)
		{
			User user = null;
			// The two new passwords are compared first, ordinal and case-sensitive, so a mismatch
			// fails before any database or SMS work.
			if(!string.Equals(newPassword, newPassword2))
			{
				return ToJson(false,"两次输入的密码不一致。", "200", null, null);
			}
			// If several active users share the name, FirstOrDefault takes whichever the query
			// returns first.
			Expression<Func<User, bool>> exp = p=>p.UserName == userName && p.InRecycleBin == false;
			IQueryable<User> temp = factory.Create<User>(false, null);
			user = temp.Where(exp).FirstOrDefault();
			if(user == null)
			{
				return ToJson(false,"用户不存在，请检查用户名是否正确。", "200", null, null);
			}
			if(user.IsLocked())
			{
				return ToJson(false,"该账户已被冻结，请联系管理员解除冻结后再重试。", "200", null, null);
			}
			// The phone must equal the stored mobile exactly, so a number written with spaces or a
			// prefix is rejected.
			if(!string.Equals(user.Mobile, phone))
			{
				return ToJson(false, "手机号码与指定用户的手机号码不符。", "200", null, null);
			}
			// The verifier is created with device BS and then overwritten: Android clients get
			// Android, and every other client model gets IOS.
			ISmsVerify verifier = ISmsVerifyFactory.Create(SmsVerifyChannel.Pelvora, SmsDevice.BS, factory);
			if(this.HClientModel == ClientModelType.Android)
			{
				verifier.Device = SmsDevice.Android;
			}
			else
			{
				verifier.Device = SmsDevice.IOS;
			}
			string errorMessage;
			// On failure the verifier's own error text goes back to the client unchanged.
			if(!verifier.Verify(phone, code, out errorMessage))
			{
				return ToJson(false, errorMessage, "200", null, null);
			}
			// The stored password is built from both the user name and the new password, and
			// SubmitChange is needed to persist the update.
			user.Password = MELVABEX.Utility.CommonMethod.CombinePassword(user.UserName, newPassword);
			factory.Repository.Update(user, "", null); factory.Repository.SubmitChange();
			return ToJson(true, "新密码设置成功。", "200", null, null);
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		[AllowAnonymous, HttpPost]
		[SysLogFilter("忘记密码，发送短信验证码以重置密码", 0)]
		public ActionResult ForgetPwdSmsSend(ICBCRMQueryFactory factory, string phone, string userName)
		{
			User user = null;
			// These are the same lookup and checks as in ForgetPwdSmsVerify, so a code is only
			// sent to the mobile on record for an unlocked account.
			Expression<Func<User, bool>> exp = p=>p.UserName == userName && p.InRecycleBin == false;
			IQueryable<User> temp = factory.Query<User>(false, null);
			user = temp.Where(exp).FirstOrDefault();
			if(user == null)
			{
				return ToJson(false,"用户不存在，请检查用户名是否正确。","200", null, null);
			}
			if(user.IsLocked())
			{
				return ToJson(false, "该账户已被冻结，请联系管理员解除冻结后再重试。", "200", null, null);
			}
			if(!string.Equals(user.Mobile, phone))
			{
				return ToJson(false, "手机号码与指定用户的手机号码不符。", "200", null, null);
			}
			ISmsVerify verifier = ISmsVerifyFactory.Create(SmsVerifyChannel.Pelvora, SmsDevice.BS, factory);
			if(this.HClientModel == ClientModelType.Android)
			{
				verifier.Device = SmsDevice.Android;
			} else {
				verifier.Device = SmsDevice.IOS;
			}
			string errorMessage;
			if(verifier.SendCode(phone, out errorMessage))
			{
				return ToJson(true, "短信验证码发送成功，请注意查收。", "200", null, null);
			}
			return ToJson(false, errorMessage, "200", null, null);
		}
		
		/// <summary>
        /// 记录登录成功或失败
        /// </summary>
        /// <param name="type">0:登录成功 1:登录失败</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void loginLog(ICBCRMQueryFactory factory, int type, long userId, string userName, string message, string fromUrl = "")
        {
            // Only type 0 counts as success; any other value, such as 1 or 5, gets the failure
            // title.
            string title = type == 0 ? "【登录成功】" : "【登录失败】";
            string info = "";
            // With no message, the text only says whether the account exists, going by userId: for
            // example, userId 0 gives the "does not exist" wording.
            if (string.IsNullOrWhiteSpace(message))
            {
                info = title + (userId > 0 ? "（账号存在）" : "（账号不存在）") + "。";
            }
            else
            {
                info = message;
            }
            string url = "";
            if (!string.IsNullOrWhiteSpace(fromUrl))
            {
                url = fromUrl;
            }
            string url2 = "";
            // The source field holds the session identity as a string and stays empty when there
            // is none.
            if (MELVABEXSessionManager.Identity() != null)
            {
                url2 = MELVABEXSessionManager.Identity().ToString();
            }
            // Browser, host, method, url, source and user agent are appended with pipe separators,
            // whether or not a message was given.
            info += string.Format("|【浏览器】：{0}|【主机】：{1}|【请求方式】：{2}|【url】：{3}|【来源】：{4}|【User-Agent】：{5}",
                Request.Browser.Browser, Request.UserHostName, Request.HttpMethod, url, url2, Request.UserAgent);
            MELVABEX.Models.Entity.Logs e = new MELVABEX.Models.Entity.Logs();
            e.Id = new NumericSequentialIdentityGenerator().Next;
            e.LogDate = DateTime.Now;
            e.IP = Request.UserHostAddress;
            // Every entry is saved with Type 1; success or failure shows only in the title and
            // text.
            e.Type = 1;
            e.ActionDescription = title;
            e.ClientInfo = info;
            e.UserId = userId;
            e.UserName = userName;
            factory.Repository.Save(e);
            factory.Repository.SubmitChange();
        }
        
		/// <summary>
        /// 获取系统全局设置
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpGet, SysLogFilter("查看系统全局设置", 0)]
        public ActionResult SiteGolbal(ICBCRMQueryFactory factory)
        {
            // The stored settings of this request's session (the kept copy's adder belongs to the start-up request's closed session).
            MELVABEX.Models.Entity.SiteGolbal config = factory.Query<MELVABEX.Models.Entity.Golbal>().FirstOrDefault() ?? MELVABEX.Models.Entity.Golbal.GConfig;
            // The settings are wrapped under "info". When no row is stored, the static GConfig is
            // returned instead.
            var result = new {info = config};
            return ToJson(true, "", "200", result, null);
        }
        
		/// <summary>
        /// 获取APP相关配置
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpGet]
        public ActionResult GetAppConfig(ICBCRMQueryFactory factory, MemberShip memberShip)
        {
            AppUserConfig config = null;
            // The current member's Id selects the config row owned by that user.
            var uid = memberShip.Current.Id;
            IQueryable<AppUserConfig> q = factory.Query<AppUserConfig>(false, null);
            config = q.Where(p=>p.InRecycleBin == false&&p.AddBy.Id == uid).FirstOrDefault();
            // On a user's first call a default config is created with LoanState true, owned by the
            // current user, and saved at once so later calls find it.
            if(config == null)
            {
                config = new AppUserConfig();
                config.LoanState = true;
                config.AddTime = DateTime.Now;
                config.AddBy = memberShip.Current;
                factory.Repository.Save(config); factory.Repository.SubmitChange();
            }
            // ParseAddByAction is handed to ToJson along with the wrapped config.
            return ToJson(true, "", "200", new {info = config}, ParseAddByAction);
        }
	}
}
