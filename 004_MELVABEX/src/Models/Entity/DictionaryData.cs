using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class DictionaryData : Basic<long>
    {
        public virtual long DictionaryId { get; set; }
        public virtual long? ParentId { get; set; }
        public virtual string Data { get; set; }
        public virtual int Sort { get; set; }
        public virtual bool Enable { get; set; }
        public virtual int? Type { get; set; }
        public virtual IList<DictionaryData> Child { get; set; }

        public virtual bool IsDefault { get; set; }
        public virtual string Code { get; set; }
    }
}
