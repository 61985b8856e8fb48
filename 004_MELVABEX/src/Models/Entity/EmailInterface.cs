using System;

namespace MELVABEX.Models.Entity
{
    public class EmailInterface : Basic<long>
    {
        public virtual long EmployeeId { get; set; }
        public virtual string AccountCollect { get; set; }
        public virtual string AccountSend { get; set; }
        public virtual string AccountPassword { get; set; }
        public virtual string IMAPIP { get; set; }
        public virtual int? IMAPPort { get; set; }
        public virtual string POP3IP { get; set; }
        public virtual int? POP3Port { get; set; }
        public virtual bool IsEncrypt { get; set; }

    }
}
