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
        /// <summary>An entry of the system's own (CustomerController.17 lists these first).</summary>
        public virtual bool IsSystem { get; set; }
        public virtual string Code { get; set; }
        /// <summary>The member a dictionary entry is found by (MarketController.40: its code).</summary>
        public const string DIC_KEY = "Code";
        public virtual int? Value { get; set; }
        public virtual Dictionaries Dictionary { get; set; }
        public virtual string Remarks { get; set; }
        public virtual string Attachment { get; set; }
    }
}
