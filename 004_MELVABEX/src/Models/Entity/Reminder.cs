using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>
    /// 发给用户的提醒
    /// </summary>
    public class Reminder : Basic<long>
    {
        public virtual string Title { get; set; }
        public virtual string Content { get; set; }
        public virtual bool IsUrgent { get; set; }
        public virtual long ReferenceID { get; set; }
        public virtual string Type { get; set; }
        public virtual string Entry { get; set; }
        public virtual DateTime AddDate { get; set; }
        public virtual string EntryUrl { get; set; }
        public virtual long AcceptBy { get; set; }
    }
}
