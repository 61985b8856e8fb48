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
        /// <summary>The sender: a user's id for local mail, else an address (ToolsController.6).</summary>
        public virtual string MailFrom { get; set; }
        /// <summary>Local mail, whose MailTo holds user ids separated by ';' (ToolsController.6).</summary>
        public virtual bool IsLocal { get; set; }
    }
}
