using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Const = MELVABEX.Resource.Const;
using MELVABEX.Resource;
using MELVABEX.Utils;
using System.Linq.Expressions;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Models.Query;
using System.Web.Security;
using MELVABEX.Utils.ExpressionExt;
using System.Runtime.CompilerServices;
using MELVABEX.Utils.FileSys;
using MELVABEX.Utils.HttpExt;
using Newtonsoft.Json;
using System.IO;
using NHibernate.Transform;
using Excel = MELVABEX.Utils.Excel;
using System.Data;
using MELVABEX.Models.Entity.Students;
using MELVABEX.Models.Dto;
using MELVABEX.Utils.Filter;
using MELVABEX.Utils.Alert;
using MELVABEX.Utils.Email;
using MELVABEX.Utils.EduStoreProxy;
using MELVABEX.Utils.EduStoreProxy.Entities;
using MELVABEX.Utils.Web;
using MELVABEX.Utils.SmsVerify;
using Microsoft.CSharp.RuntimeBinder;

namespace MELVABEX.Controllers
{
	public partial class MobileController : BaseController
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SysLogFilter("忘记密码，用短信验证码重置密码", SystemLogTypeEnum.None)]
		[AllowAnonymous, HttpPost]
		public ActionResult ForgetPwdSmsVerify(ICBCRMQueryFactory factory, string phone, string code, string userName, string newPassword, string newPassword2)
		{
			User user = null;
			// Both entries must match before any lookup, so a mismatch is rejected without
			// touching the database or the SMS service.
			if(!ValidateUtils.Equals(newPassword, newPassword2))
			{
				return ToJson(false,"两次输入的密码不一致。", Const.ReturnUrl, null, null);
			}
			// Users in the recycle bin are treated as nonexistent, so a deleted account cannot be
			// reset.
			Expression<Func<User, bool>> exp = p=>p.UserName == userName && p.InRecycleBin == false;
			IQueryable<User> temp = factory.Create<User>(false, null);
			user = temp.Where(exp).FirstOrDefault();
			if(user == null)
			{
				return ToJson(false,"用户不存在，请检查用户名是否正确。", Const.ReturnUrl, null, null);
			}
			if(user.IsLocked())
			{
				return ToJson(false,"该账户已被冻结，请联系管理员解除冻结后再重试。", Const.ReturnUrl, null, null);
			}
			// The phone must equal the mobile number on record for this user, so a code sent to
			// another number cannot reset this account.
			if(!ValidateUtils.Equals(user.Mobile, phone))
			{
				return ToJson(false, "手机号码与指定用户的手机号码不符。", Const.ReturnUrl, null, null);
			}
			// The verifier is built for the BS device and then switched by client type: Android
			// clients get the Android device and every other client, not only iOS, gets the IOS
			// device.
			ISmsVerify verifier = ISmsVerifyFactory.Create(SmsVerifyChannel.Pelvora, SmsDevice.BS, factory);
			if(this.HClientModel == ClientModelType.Android)
			{
				SetSmsVerifyDevice(verifier, SmsDevice.Android);
			}
			else
			{
				SetSmsVerifyDevice(verifier, SmsDevice.IOS);
			}
			string errorMessage;
			// On failure the verifier's own message is returned to the client unchanged.
			if(!verifier.Verify(phone, code, out errorMessage))
			{
				return ToJson(false, errorMessage, Const.ReturnUrl, null, null);
			}
			// The new password is stored only after every check and the SMS code verification have
			// passed, so any early return leaves the account unchanged.
			user.ResetPassword(user.HashHmacPassword(newPassword));
			SaveChanges(factory, user, "");
			return ToJson(true, "新密码设置成功。", Const.ReturnUrl, null, null);
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		[AllowAnonymous, HttpPost]
		[SysLogFilter("忘记密码，发送短信验证码以重置密码", SystemLogTypeEnum.None)]
		public ActionResult ForgetPwdSmsSend(ICBCRMQueryFactory factory, string phone, string userName)
		{
			User user = null;
			// The checks here mirror the reset endpoint, so a code is only sent to the mobile
			// number already stored for an active, unlocked user.
			Expression<Func<User, bool>> exp = p=>p.UserName == userName && p.InRecycleBin == false;
			IQueryable<User> temp = factory.Query<User>(false, null);
			user = temp.Where(exp).FirstOrDefault();
			if(user == null)
			{
				return ToJson(false,"用户不存在，请检查用户名是否正确。",Const.ReturnUrl, null, null);
			}
			if(user.IsLocked())
			{
				return ToJson(false, "该账户已被冻结，请联系管理员解除冻结后再重试。", Const.ReturnUrl, null, null);
			}
			if(!ValidateUtils.Equals(user.Mobile, phone))
			{
				return ToJson(false, "手机号码与指定用户的手机号码不符。", Const.ReturnUrl, null, null);
			}
			ISmsVerify verifier = ISmsVerifyFactory.Create(SmsVerifyChannel.Pelvora, SmsDevice.BS, factory);
			if(this.HClientModel == ClientModelType.Android)
			{
				SetSmsVerifyDevice(verifier, SmsDevice.Android);
			} else {
				SetSmsVerifyDevice(verifier, SmsDevice.IOS);
			}
			string errorMessage;
			if(verifier.SendCode(phone, out errorMessage))
			{
				return ToJson(true, "短信验证码发送成功，请注意查收。", Const.ReturnUrl, null, null);
			}
			return ToJson(false, errorMessage, Const.ReturnUrl, null, null);
		}
		
		/// <summary>
        /// 记录登录成功或失败
        /// </summary>
        /// <param name="type">0:登录成功 1:登录失败</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void loginLog(ICBCRMQueryFactory factory, int type, long userId, string userName, string message, string fromUrl = "")
        {
            // Any type other than 0 is logged as a failure, not only 1.
            string title = type == 0 ? "【登录成功】" : "【登录失败】";
            string info = "";
            // A caller-supplied message replaces the default summary; the default only says
            // whether the account exists, judged by userId being greater than zero.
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
            // The membership lookup runs twice, once for the null test and once for the value.
            if (MemberShipCenter.Create(this.Request) != null)
            {
                url2 = MemberShipCenter.Create(this.Request).ToString();
            }
            // Request details are appended to both the default and the caller-supplied message,
            // separated by "|".
            info += string.Format("|【浏览器】：{0}|【主机】：{1}|【请求方式】：{2}|【url】：{3}|【来源】：{4}|【User-Agent】：{5}",
                Request.Browser.Browser, Request.UserHostName, Request.HttpMethod, url, url2, Request.UserAgent);
            MELVABEX.Models.Entity.Logs e = new MELVABEX.Models.Entity.Logs();
            e.Id = new NumericSequentialIdentityGenerator().GenerateId();
            e.CreateDate = DateTime.Now;
            e.IP = Request.UserHostAddress;
            // Every login record, success or failure, is written with Type 1; success and failure
            // are told apart only by the title.
            e.Type = 1;
            e.Title = title;
            e.Msg = info;
            e.UserId = userId;
            e.UserName = userName;
            factory.Add(e);
            InsertOrUpdate(factory, e, null);
        }
        
		/// <summary>
        /// 获取系统全局设置
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpGet, SysLogFilter("查看系统全局设置", SystemLogTypeEnum.None)]
        public ActionResult SiteGolbal(ICBCRMQueryFactory factory)
        {
            MELVABEX.Models.Entity.SiteGolbal config = (MELVABEX.Models.Entity.SiteGolbal)MELVABEX.Models.Entity.SiteGolbal.NewInstance(factory);
            var result = new {info = config};
            return ToJson(true, "", Const.ReturnUrl, result, null);
        }
        
		/// <summary>
        /// 获取APP相关配置
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpGet]
        public ActionResult GetAppConfig(ICBCRMQueryFactory factory, MemberShip memberShip)
        {
            AppUserConfig config = null;
            var uid = memberShip.Id;
            IQueryable<AppUserConfig> q = factory.Query<AppUserConfig>(false, null);
            // Only settings that are not in the recycle bin and were added by the current member
            // count.
            config = q.Where(p=>p.InRecycleBin == false&&p.AddBy.Id == uid).FirstOrDefault();
            // On first use a default config is created and saved with LoanState on, so later calls
            // find and return the stored row.
            if(config == null)
            {
                config = new AppUserConfig();
                config.LoanState = true;
                config.AddTime = DateTime.Now;
                config.Update(memberShip.Id);
                SaveChanges(config);
            }
            return ToJson(true, "", Const.ReturnUrl, new {info = config}, null);
        }
	}
}
