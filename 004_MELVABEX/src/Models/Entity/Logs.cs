using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class Logs : Basic<long>
    {
        public virtual DateTime LogDate { get; set; }
        public virtual string IP { get; set; }
        public virtual int Type { get; set; }
        public virtual string ActionDescription { get; set; }
        public virtual string ClientInfo { get; set; }
        public virtual long UserId { get; set; }
        public virtual string UserName { get; set; }
    }
}
