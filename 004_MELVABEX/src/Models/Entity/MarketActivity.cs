using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class MarketActivity : Basic<long>
    {
        public virtual string ActivityTheme { get; set; }
    }
}
