using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class ChannelDevAndMaint : Basic<long>
    {
        public virtual string Title { get; set; }
        public virtual long? ChannelAgentId { get; set; }
        public virtual string Executor { get; set; }
        public virtual DateTime? ExecutorTime { get; set; }
    }
}
