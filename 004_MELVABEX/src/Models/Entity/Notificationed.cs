using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>When a kind of notification (type and module) was last sent to a user.</summary>
    public class Notificationed : Basic<long>
    {
        public virtual string NotifiType { get; set; }
        public virtual string Module { get; set; }
        public virtual long UserId { get; set; }
        public virtual DateTime? LastTime { get; set; }
    }
}
