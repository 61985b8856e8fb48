using System;
using System.Configuration;
using System.Reflection;
using System.Threading;
using MELVABEX.Models.Entity;
using MELVABEX.Utility;

namespace MELVABEX.Utils
{
    /// <summary>
    /// Ascending 64-bit ids: the current time in milliseconds times 1000 plus a counter, so ids
    /// made in the same millisecond still differ and later ids are larger.
    /// </summary>
    public class NumericSequentialIdentityGenerator
    {
        private static long _last;

        public long Next
        {
            get
            {
                long candidate = (DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond) * 1000;
                while (true)
                {
                    long last = Interlocked.Read(ref _last);
                    long next = candidate > last ? candidate : last + 1;
                    if (Interlocked.CompareExchange(ref _last, next, last) == last)
                        return next;
                }
            }
        }
    }

    public partial class SeqGenerator
    {
        /// <summary>Default file of the sequence, under the web root.</summary>
        private void Initialize()
        {
            if (string.IsNullOrEmpty(path))
                path = "~/App_Data/SeqGenerator.txt";
        }
    }

    /// <summary>Makes the SMS gateway client of a channel (MessageInterface.Channel).</summary>
    public static class SMSFactory
    {
        public static ISMS Create(int channel)
        {
            switch (channel)
            {
                case 1: return new SMSZhihui();
                case 2: return new SMSCb();
                case 3: return new SMSMeilian();
                case 4: return new SMSYifeng();
                // The group send of channel 5 joins one encoded text per number (Encoded), which
                // only SmsEnt's personalised send (mdgxsend) reads.
                case 5: return new SmsEnt();
                default: throw new NotSupportedException("不支持的短信通道：" + channel);
            }
        }
    }

    /// <summary>Settings read from appSettings under the member's own name.</summary>
    public static class WebConfigHelper
    {
        public static string Get(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }

        public static string mobapi_base_address { get { return Get("mobapi_base_address"); } }
        public static string mobapi_SmsVerify_StuRegist_Address { get { return Get("mobapi_SmsVerify_StuRegist_Address"); } }
        public static string mobapi_SmsVerify_VTOKEN_Key { get { return Get("mobapi_SmsVerify_VTOKEN_Key"); } }
        public static string mobapi_SmsVerify_VTOKEN_Value_ios { get { return Get("mobapi_SmsVerify_VTOKEN_Value_ios"); } }
        public static string mobapi_SmsVerify_VTOKEN_Value_android { get { return Get("mobapi_SmsVerify_VTOKEN_Value_android"); } }
        public static string mobapi_SmsVerify_ContentType_Key { get { return Get("mobapi_SmsVerify_ContentType_Key"); } }
        public static string mobapi_SmsVerify_ContentType_Value { get { return Get("mobapi_SmsVerify_ContentType_Value"); } }
        public static string mobapi_SmsVerify_PHONE_Key { get { return Get("mobapi_SmsVerify_PHONE_Key"); } }
        public static string mobapi_SmsVerify_VERIFICATIONCODE_Key { get { return Get("mobapi_SmsVerify_VERIFICATIONCODE_Key"); } }
        public static string mobapi_SmsVerify_RETURNCODE_Key { get { return Get("mobapi_SmsVerify_RETURNCODE_Key"); } }
        public static string mobapi_SmsVerify_RETURNCODE_SuccessValue { get { return Get("mobapi_SmsVerify_RETURNCODE_SuccessValue"); } }
        public static string mobapi_SmsVerify_RETURNCODE_CodeErrorValue { get { return Get("mobapi_SmsVerify_RETURNCODE_CodeErrorValue"); } }
        public static string mobapi_SmsVerify_ReturnMsg_CodeError { get { return Get("mobapi_SmsVerify_ReturnMsg_CodeError"); } }
        public static string mobapi_SmsVerify_ReturnMsg_Failure { get { return Get("mobapi_SmsVerify_ReturnMsg_Failure"); } }
        public static string mobapi_SmsVerify_ReturnMsg_Exception { get { return Get("mobapi_SmsVerify_ReturnMsg_Exception"); } }
    }

    public partial class EasemobApi
    {
        static string EasemobBaseUri { get { return WebConfigHelper.Get("EasemobBaseUri"); } }
        static string EasemobAppRootUrl { get { return WebConfigHelper.Get("EasemobAppRootUrl"); } }
        static string EasemobAppOrgName { get { return WebConfigHelper.Get("EasemobAppOrgName"); } }
        static string EasemobAppName { get { return WebConfigHelper.Get("EasemobAppName"); } }
        static string EasemobAppClientID { get { return WebConfigHelper.Get("EasemobAppClientID"); } }
        static string EasemobAppClientSecret { get { return WebConfigHelper.Get("EasemobAppClientSecret"); } }
    }

    /// <summary>Version of this build: the web assembly's version.</summary>
    public static class ReferenceVersionInfo
    {
        public static Version Version { get { return typeof(ReferenceVersionInfo).Assembly.GetName().Version; } }
    }

    /// <summary>Edition of this installation, from appSettings (VersionType, VersionName, VersionNameCh, SN, UKey).</summary>
    public static class Ext
    {
        public static VersionType VersionType
        {
            get
            {
                VersionType type;
                return Enum.TryParse(WebConfigHelper.Get("VersionType"), true, out type) ? type : VersionType.None;
            }
        }
        public static string VersionName { get { return WebConfigHelper.Get("VersionName") ?? ""; } }
        public static string VersionNameCh { get { return WebConfigHelper.Get("VersionNameCh") ?? ""; } }
        public static string SN { get { return WebConfigHelper.Get("SN") ?? ""; } }
        public static string UKey { get { return WebConfigHelper.Get("UKey") ?? ""; } }
    }

    /// <summary>Handlers of the entities' life-cycle events (Spring object "domainEvents").</summary>
    public interface IDomainEvents
    {
        void SaveBefore(object sender, EventArgs e);
        void SaveAfter(object sender, EventArgs e);
        void UpdateBefore(object sender, EventArgs e);
        void UpdateAfter(object sender, EventArgs e);
        void MoveToRecycleBinBefore(object sender, EventArgs e);
        void MoveToRecycleBinAfter(object sender, EventArgs e);
        void DelBefore(object sender, EventArgs e);
        void DelAfter(object sender, EventArgs e);
    }
}

namespace MELVABEX.Utility.Common
{
    public static class MELVABEXConfigurationManager
    {
        /// <summary>appSettings "EnableDomainEvents" (true/false, default false).</summary>
        public static bool GetEvents()
        {
            bool value;
            return bool.TryParse(ConfigurationManager.AppSettings["EnableDomainEvents"], out value) && value;
        }
    }
}
