namespace MELVABEX.Utils
{
    /// <summary>
    /// The messages of the role pieces' resource table (SettingsController.RoleManagement) and the fixed-asset
    /// return's names (OfficeController.AssetReturns). Their text is in no file, so each entry answers with its own name.
    /// </summary>
    public static class Resource
    {
        public const string AccessMeg = "AccessMeg";
        public const string OperSuccess = "OperSuccess";
        public const string settingsControler = "settingsControler";
        public const string settingsControlerSelectNull = "settingsControlerSelectNull";
        public const string settingsInnerRoleNoCopy = "settingsInnerRoleNoCopy";
        public const string settingsNoDisableSelf = "settingsNoDisableSelf";
        public const string settingsRoleNotExist = "settingsRoleNotExist";
        public const string settings_Lock = "settings_Lock";
        public const string settings_UnLock = "settings_UnLock";
        public const string GetAssetsCallBackGet = "GetAssetsCallBackGet";
        public const string FixedAssetsReturn = "FixedAssetsReturn";
    }
}
