using System.Net.Mail;

namespace MELVABEX.Utility
{
    /// <summary>
    /// 邮件内容与发送设置
    /// </summary>
    public interface IEmailTransmitterBase
    {
        string Body { get; set; }
        string Title { get; set; }
        string Password { get; set; }
        string SmtpHost { get; set; }
        void AddReceiver(string to);
        void RemoveReceiver(string to);
        void AddAttachments(string path);
        void RemoveAttachments(string path);
    }

    /// <summary>
    /// 邮件发送
    /// </summary>
    public interface IEmailTransmitter
    {
        void Send();
        void SendAsync(SendCompletedEventHandler CompletedMethod);
    }
}
