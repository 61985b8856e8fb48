/*
 * Sends a five-digit SMS verification code to a phone number and later checks a code entered for
 * it, keeping all state in the HttpRuntime cache. SendCode must run first: it refuses repeat sends
 * during a cooldown, builds the message, sends it through SmsTool and only then stores the code.
 * Verify reads that entry, consumes it on a match and counts wrong tries. QFfactory must be set
 * before SendCode, which passes it to SmsTool and queries CompanyInfo with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Text;
using NHibernate.Criterion;
using NHibernate.SqlCommand;
using NHibernate.Transform;
using MELVABEX.Models.Entity;
using System.Web;
using System.Configuration;

namespace MELVABEX.Utils.SmsVerify
{
    internal class SmsVerifyPelvora : ISmsVerify
    {
        private SmsDevice _device;
        private ICBCRMQueryFactory _qfFactory;

        public SmsVerifyChannel Channel { get { return SmsVerifyChannel.Pelvora; } }

        public SmsDevice Device { get { return _device; } set { _device = value; } }

        public ICBCRMQueryFactory QFfactory { get { return _qfFactory; } set { _qfFactory = value; } }

        public bool SendCode(string phone, out string sendMsg)
        {
            sendMsg = "";
            if (string.IsNullOrEmpty(phone))
            {
                sendMsg = "请输入手机号码";
                return false;
            }

            // SMSCodeExpired is read as seconds and only sets how long a resend is refused; a
            // missing or non-numeric value falls back to 60.
            var expireStr = ConfigurationManager.AppSettings["SMSCodeExpired"];
            var exp = 60;
            if (string.IsNullOrEmpty(expireStr))
            {
                expireStr = exp.ToString();
            }
            if (int.TryParse(expireStr, out exp) == false) { exp = 60; }

			// The code itself stays valid for ten minutes whatever the setting is.
			var validMin = 10;
            // Both methods derive the same keys from the phone: the code under key, the resend
            // lock under key_sent, and the wrong-attempt count under key_tries.
            var key = "pelvora" + phone;
            var sendingKey = key + "_sent";
            if (HttpRuntime.Cache[sendingKey] != null)
            {
                sendMsg = "验证码已经发送，如果未收到的话，请稍后再尝试！";
                return false;
            }

			var now = DateTime.Now;
            var bytes = new byte[4];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }
            // The random value modulo 88789 lies in 0..88788, so codes run from 11210 to 99998 and
            // always have five digits; for example, a remainder of 500 gives 11710.
            var code = (11210 + (int)(BitConverter.ToUInt32(bytes, 0) % (99999 - 11210))).ToString();

            var tool = new SmsTool(QFfactory);
            if (!tool.IsReady)
            {
                sendMsg = tool.Message;
                return false;
            }

            var message = string.Format("验证码：{0}", code);
            // Outside channel 2 the message ends with the company's short name in brackets, or a
            // fixed fallback name when none is stored.
            if (tool.Channel != 2)
            {
                var shortName = QFfactory.Query<CompanyInfo>().Select(o => o.ShortName).FirstOrDefault();
			    if (shortName == null) { shortName = "演示公司"; }
                message = message + "【" + shortName + "】";
            }

            var re = tool.Send(phone, message);
            if (!re)
            {
                sendMsg = "短信发送失败：" + tool.Message;
                return false;
            }

            // Nothing is cached unless the send succeeded, so a failed send can be retried at
            // once; clearing the tries count gives each new code a fresh set of attempts.
            HttpRuntime.Cache.Insert(key, code, null, now.AddMinutes(validMin), System.Web.Caching.Cache.NoSlidingExpiration);
            HttpRuntime.Cache.Remove(key + "_tries");
            HttpRuntime.Cache.Insert(sendingKey, 0, null, now.AddSeconds(exp), System.Web.Caching.Cache.NoSlidingExpiration);
            sendMsg = "验证码已发送";
            return true;
        }
        public bool Verify(string phone, string code, out string verifyMsg)
        {
            verifyMsg = "";
            var key = "pelvora" + phone;
            var sendingKey = key + "_sent";

            var saved = HttpRuntime.Cache[key];

            if (saved == null)
            {
                verifyMsg = "验证码已经失效，请重新发送验证码";
                return false;
            }

            // saved holds the string cached by SendCode, so this compares the text of the two
            // codes.
            if (code.Equals(saved))
            {
                // A matched code is consumed, and the resend lock is lifted too, so another code
                // can be requested right away.
                HttpRuntime.Cache.Remove(key);
                HttpRuntime.Cache.Remove(sendingKey);
            }
            else
            {
                // Five wrong codes end the code, so a new one must be sent.
                var tries = (HttpRuntime.Cache[key + "_tries"] as int? ?? 0) + 1;
                if (tries >= 5)
                    HttpRuntime.Cache.Remove(key);
                else
                    HttpRuntime.Cache.Insert(key + "_tries", tries, null, DateTime.Now.AddMinutes(10), System.Web.Caching.Cache.NoSlidingExpiration);
                verifyMsg = "验证码不正确";
                return false;
            }
            return true;
        }

        public SmsVerifyPelvora()
        {
        }
    }
}
