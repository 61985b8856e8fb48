namespace MELVABEX.Utility
{
    /// <summary>
    /// 短信通道
    /// </summary>
    public interface ISMS
    {
        string CompanyNumber { get; set; }
        string UserName { get; set; }
        string UserPwd { get; set; }
        string PhoneList { get; set; }
        string MsgContents { get; set; }
        bool Encoded { get; set; }
        string Code { get; set; }
        string CodeDisplay { get; set; }
        string Message { get; set; }
        bool Success { get; }
        bool SendMessage();
        bool Query();
        string QueryBalance();
    }
}
