using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class MarketProbeFeedback : Basic<long>
    {
        public virtual string Title { get; set; }
    }
}
