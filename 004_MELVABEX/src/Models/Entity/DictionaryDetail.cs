using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class DictionaryDetail : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual DictionaryDetail Parent { get; set; }
    }
}
