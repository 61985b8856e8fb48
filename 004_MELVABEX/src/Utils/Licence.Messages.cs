using System.Configuration;

namespace MELVABEX.Utils
{
    /// <summary>Answer of the licence server to activation, login and app-binding calls.</summary>
    public class PELVORAMessage
    {
        public bool Result { get; set; }
        public string Message { get; set; }
        public string ErrorCode { get; set; }
        /// <summary>The payload: a text (the SN of an activation) or an object (a binding's keys).</summary>
        public dynamic Data { get; set; }
    }

    /// <summary>Answer of the licence server to "may this certificate be updated?".</summary>
    public class PELVORACertUpdateState
    {
        public bool IsUpdate { get; set; }
        public string Message { get; set; }
    }

    /// <summary>Error codes of the licence answers.</summary>
    public static class XTypes
    {
        public const string SN_ERROR_CODE = "600";
    }

    /// <summary>Switches of the licence client, from appSettings.</summary>
    public static class ConfigHelper
    {
        /// <summary>appSettings "IsSupportSNBind" (true/false, default false).</summary>
        public static string GetValueByKey(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }

        public static bool IsSupportSNBind()
        {
            bool value;
            return bool.TryParse(ConfigurationManager.AppSettings["IsSupportSNBind"], out value) && value;
        }
    }

    /// <summary>
    /// Addresses of the outside servers, from appSettings: the licence server's base address and
    /// its calls relative to it.
    /// </summary>
    public static class GlobalConfig
    {
        public static string PELVORAUpDownAddress { get { return Setting("PELVORAUpDownAddress", ""); } }
        public static string ActiveUri { get { return Setting("PELVORAActiveUri", "Api/Active/"); } }
        public static string UpdateStateUri { get { return Setting("PELVORAUpdateStateUri", "Api/UpdateState/"); } }
        public static string VerifyUri { get { return Setting("PELVORAVerifyUri", "Api/Verify/"); } }
        public static string UpdateUri { get { return Setting("PELVORAUpdateUri", "Api/Update/"); } }
        public static string BindAppUri { get { return Setting("PELVORABindAppUri", "Api/BindApp/"); } }
        public static string UnBindAppUri { get { return Setting("PELVORAUnBindAppUri", "Api/UnBindApp/"); } }

        private static string Setting(string key, string defaultValue)
        {
            return ConfigurationManager.AppSettings[key] ?? defaultValue;
        }
    }
}
