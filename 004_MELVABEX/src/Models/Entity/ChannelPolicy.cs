using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class ChannelPolicy : Basic<long>
    {
        public virtual string Title { get; set; }
        public virtual DateTime? StartDate { get; set; }
    }
}
