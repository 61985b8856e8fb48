using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class Articles : Basic<long>
    {
        public virtual string Title { get; set; }
        public virtual long? TypeId { get; set; }
        public virtual string Category { get; set; }
        public virtual string Summary { get; set; }
        public virtual string Content { get; set; }
        public virtual int? Hits { get; set; }
        public virtual int? CommentCount { get; set; }
        public virtual bool CanPublish { get; set; }
        public virtual string Tokens { get; set; }
        // Not stored: the readers' ids held in Tokens (comma-separated).
        public virtual List<string> TokenList { get { return new List<string>((Tokens ?? "").Split(',')); } }
    }
}
