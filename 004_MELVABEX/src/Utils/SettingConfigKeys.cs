namespace MELVABEX.Utils
{
    /// <summary>
    /// Names of the settings (SettingConfigs) the office pieces read: the code names them, no script
    /// holds them, so each key is its own name.
    /// </summary>
    public static class SettingConfigKeys
    {
        public const string Daily_Comment_PushMessage = "Daily_Comment_PushMessage";
    }
}
