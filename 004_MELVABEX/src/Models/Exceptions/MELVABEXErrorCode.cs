namespace MELVABEX.Models.Exceptions
{
    /// <summary>Messages of the application's errors.</summary>
    public static class MELVABEXErrorCode
    {
        public const string NotAuthoriseMsg = "您没有权限执行此操作";
        public const string UndefinedMimeType = "未定义的响应类型";
    }

    /// <summary>Messages of the update-task runner (CRMUpdateTaskExecuter).</summary>
    public static class CloseXmlView
    {
        public const string CloseNext = "更新任务无法继续";
        public const string Exception = "更新任务执行出错";
    }
}
