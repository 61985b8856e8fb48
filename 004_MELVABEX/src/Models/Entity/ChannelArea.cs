using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class ChannelArea : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual ChannelArea Parent { get; set; }
        public virtual int Sort { get; set; }
    }
}
