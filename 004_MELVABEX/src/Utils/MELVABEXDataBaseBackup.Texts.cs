namespace MELVABEX.Utils
{
    /// <summary>Names of the settings in ~/structure/backup-config.xml, as SettingsController.CallAndBackup's DatabaseBackupSaveConfig writes them.</summary>
    public static class Constants
    {
        public const string BACKUP_CONFIG_IsAutoBackup = "auto";
        public const string BACKUP_CONFIG_Type = "type";
        public const string BACKUP_CONFIG_DayOfWeek = "week";
        public const string BACKUP_CONFIG_LessHour = "hour";
        public const string BACKUP_CONFIG_LessMinute = "minute";
    }

    /// <summary>Texts of the messages, by area.</summary>
    public static class MELVABEXStrLan
    {
        public static class Language
        {
            public static class DatabaseBackup
            {
                public const string backup_fail = "数据库备份失败：";
                public const string can_not_get_database_object = "无法获取数据库对象";
                public const string auto_backup_success = "自动备份成功：";
                public const string auto_backup_fail = "自动备份失败：";
            }
        }
    }
}

namespace MELVABEX.Models
{
    /// <summary>Ids for records saved with an id of their own (see NumericSequentialIdentityGenerator).</summary>
    public class MELVABEXIdentityGenerator
    {
        public object Generate(object session, object entity)
        {
            return new MELVABEX.Utils.NumericSequentialIdentityGenerator().Next;
        }
    }
}
