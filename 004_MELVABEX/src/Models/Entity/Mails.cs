using System;

namespace MELVABEX.Models.Entity
{
    public class Mails : Basic<long>
    {
        public virtual string MessageID { get; set; }
        public virtual string MailTo { get; set; }
        public virtual long MailToUid { get; set; }
        public virtual long MailReplyId { get; set; }
        public virtual long MailCreate { get; set; }
        public virtual int MailState { get; set; }
        public virtual int IsSubMail { get; set; }
        public virtual bool IsRead { get; set; }
        public virtual string MailSubject { get; set; }
        public virtual string BodyPlainText { get; set; }
        public virtual string MailSign { get; set; }
        public virtual int MailAccept { get; set; }
        public virtual bool IsRecDel { get; set; }
        public virtual bool IsDeleted { get; set; }
        public virtual long UploadId { get; set; }
        public virtual bool IsHasAttachment { get; set; }
        public virtual DateTime? MailSendTime { get; set; }
        /// <summary>The sender: a user's id for local mail, else an address (ToolsController.ResultHandlers).</summary>
        public virtual string MailFrom { get; set; }
        /// <summary>Local mail, whose MailTo holds user ids separated by ';' (ToolsController.ResultHandlers).</summary>
        public virtual bool IsLocal { get; set; }
        public const int IN_TARGET_CALENDAR = 4991904, IN_TARGET_FOLLOWUP = 10067000, IN_TARGET_CUSSERVICE = 10068000, IN_TARGET_COMPLAIN = 10039000;
        /// <summary>A reminder's source record (AccountController.ScheduleNotices): one of the IN_TARGET_ types and its id.</summary>
        public virtual int? TargetType { get; set; }
        public virtual long? TargetId { get; set; }
        public virtual long? Sender { get; set; }
        public virtual string MailReceiver { get; set; }
        public virtual int? MailSending { get; set; }
        /// <summary>A pushed reminder (AccountController.DueReminders).</summary>
        public virtual bool? isAutoPush { get; set; }
        public virtual string PushContent { get; set; }
        public virtual DateTime? PushTime { get; set; }
        public virtual long? PushStaffId { get; set; }
        public virtual string PushStaffName { get; set; }
        public virtual string UserHeadPhoto { get; set; }
        public virtual int? AppType { get; set; }
    }
}
