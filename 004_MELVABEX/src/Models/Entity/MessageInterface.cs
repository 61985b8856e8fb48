using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class MessageInterface : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual string Code { get; set; }
        public virtual int Channel { get; set; }
        public virtual string Account { get; set; }
        public virtual string Password { get; set; }
        public virtual string CompanyNumber { get; set; }
        public virtual bool IsDefault { get; set; }
        public virtual bool IsEnable { get; set; }
    }
}
