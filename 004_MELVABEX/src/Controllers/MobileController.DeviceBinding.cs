/*
 * Exposes mobile endpoints that send an SMS verification code, bind the request's device serial to
 * a user once that code checks out, and return the Easemob token. SendSmsVerify and DeviceBind
 * first run the same checks: no active user with a different phone may already list the serial
 * from HDeviceSn, and a user with the given phone must exist. DeviceBind then registers phone,
 * name and serial through PELVORAAnswerBase.BindAppUser. It next records the device on the user,
 * saves it and drops the user's membership cache. Finally it returns a token object carrying
 * license details. Every reply passes "200" as the code string, with success carried in the
 * boolean.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using System.Runtime.CompilerServices;
using MELVABEX.Utils;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils.SmsVerify;

namespace MELVABEX.Controllers
{
    public partial class MobileController : BaseController
    { 
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [SysLogFilter("新增设备绑定")]
        [AllowAnonymous]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult DeviceBind(string phone, string deviceName, string verifyCode, ICBCRMQueryFactory factory)
        {
            // 检查客户端授权
            ClientFlage flage = PELVORAAnswerBase.GetCurFlage();
            // Without a license serial the request is refused before any SMS or database work is
            // done.
            if (string.IsNullOrEmpty(flage.SN))
                return ToJson(false, "客户端未授权", "200");

            // Bundles the phone with the request's device serial so the lambdas below capture
            // both.
            var that = new { phone = phone, deviceSn = HDeviceSn };

            ISmsVerify verify = ISmsVerifyFactory.Create(SmsVerifyChannel.Pelvora, SmsDevice.BS, factory);
            // Any client model other than Android is treated as iOS.
            if (HClientModel == ClientModelType.Android)
                verify.Device = SmsDevice.Android;
            else
                verify.Device = SmsDevice.IOS;
            string error = null;
            if (!verify.Verify(that.phone, verifyCode, out error))
                return ToJson(false, error, "200");

            MELVABEXAppContext.log.Debug("设备绑定，验证码验证通过。");

            // The device-list test runs in memory after ToList, so every active user with another
            // phone is loaded; a null serial is looked up as an empty key.
            User user = factory.Query<User>().Where(m => m.Phone != that.phone && m.InRecycleBin == false).ToList().Where(m => m.DeviceSnList != null && m.DeviceSnList.ContainsKey(that.deviceSn ?? "")).FirstOrDefault();
            if (user != null)
            {
                return ToJson(false, string.Format("手机号已被其他设备绑定"), "200");
            }
            
            user = factory.Create<User>().Where(m => m.Phone == that.phone).FirstOrDefault();

            if (user == null)
                return ToJson(false, "手机号未找到", "200");

            try
            {
                PELVORAAnswerBase rslt = PELVORAAnswerBase.Create(true);

                var name = user.Name;
                // Name falls back to UserName when empty, e.g. Name "" and UserName "li" sends
                // "li" to BindAppUser.
                if (string.IsNullOrEmpty(name))
                {
                    name = user.UserName;
                }

                var result = rslt.BindAppUser(that.phone, name, that.deviceSn);

                MELVABEXAppContext.log.Debug("设备绑定，获取VCB绑定授权Token结束:" + result);

                // Success is judged only by the reply text containing 成功; any other text goes back
                // to the client as the error message.
                if (!result.Contains("成功"))
                return ToJson(false, result, "200");
            }
            catch (Exception ex)
            {
                MELVABEXAppContext.log.Error("注册VCB用户出错", ex);
                // Appends the inner exception's message when there is one, otherwise the outer
                // one.
                string err = "设备验证失败，请重试。" + (ex.InnerException != null ? ex.InnerException.Message : ex.Message);
                return ToJson(false, err, "200");
            }

            // The user is changed and saved only for a new serial; a device already on the list
            // goes straight to building the token.
            if (!user.DeviceSnList.ContainsKey(that.deviceSn))
            {
                user.AddDevice(that.deviceSn, deviceName);

                if (string.IsNullOrEmpty(user.EasemobUser))
                {
                    // An Easemob registration failure is logged and swallowed, so it does not stop
                    // the binding from being saved.
                    try
                    {
                        createEasemobUser(user);
                    }
                    catch (Exception ex)
                    {
                        MELVABEXAppContext.log.Error("注册环信用户出错", ex);
                    }
                }

                factory.Repository.Update(user, "", null);
                factory.Repository.SubmitChange();
                // Cache removal follows SubmitChange, so a later load reads the saved device list.
                MELVABEXSessionManager.RemoveMemberShipCache(user.Id);
            }

            // TokenId is a fresh GUID on each call, and IsLimited is true whenever ExpireOfDay has
            // a value.
            var tokenh5 = new
            {
                UserCode = user.UserName,
                UserID = user.Id,
                TokenId = Guid.NewGuid().ToString(),
                ClientFlage = new
                {
                    CustomerName = flage.CMYName,
                    Edition = MELVABEXAppContext.VersionType,
                    flage.MachineCode,
                    LicenseCode = flage.SN,
                    flage.IssueTime,
                    IsTrial = MELVABEXAppContext.VersionType == VersionType.Trial,
                    flage.ExpireOfDay,
                    IsLimited = flage.ExpireOfDay.HasValue,
                    flage.NumOfAppUser,
                    flage.NumOfUser,
                    Remark = flage.Tag
                }
            };

            return ToJson(true, "新增设备绑定成功。", "200", tokenh5);
        }
        
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [AllowAnonymous]
        [SysLogFilter("请求验证码")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult SendSmsVerify(ICBCRMQueryFactory factory,string phone)
        {
            var that = new { phone = phone, deviceSn = HDeviceSn };
            if (string.IsNullOrEmpty(that.phone))
                return ToJson(false, "请输入手机号。", "200");

            // Repeats DeviceBind's ownership check before any code is sent, so no SMS goes to a
            // phone whose device is held by another user.
            var user = factory.Query<User>().Where(m => m.Phone != that.phone && m.InRecycleBin == false).ToList().Where(m => m.DeviceSnList != null && m.DeviceSnList.ContainsKey(that.deviceSn ?? "")).FirstOrDefault();
            if (user != null)
            {
                return ToJson(false, string.Format("手机号已被其他设备绑定", user.UserName, user.Name), "200");
            }

            user = factory.Query<User>().Where(m => m.Phone == that.phone).FirstOrDefault();
            if (user == null) return ToJson(false, "手机号未找到", "200");
            
            ISmsVerify verify = ISmsVerifyFactory.Create(SmsVerifyChannel.Pelvora, SmsDevice.BS, factory);
            if (HClientModel == ClientModelType.Android)
                verify.Device = SmsDevice.Android;
            else
                verify.Device = SmsDevice.IOS;

            string error;
            bool bResult = verify.SendCode(that.phone, out error);

            if (!bResult)
                return ToJson2(false, error, "200");

            MELVABEXAppContext.log.Debug("设备绑定，发送验证码成功。");

            return ToJson2(true, "验证码已经发送到您的手机。", "200");
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult GetEasemobToken()
        {
            // Unlike the two actions above, this one carries no AllowAnonymous attribute; it wraps
            // EasemobApi.Token as a Token field with an empty message.
            EasemobToken token = EasemobApi.Token;

            object jsonObj = new { Token = token };
            return ToJson(true, "", "200", jsonObj);
        }
    }
}
