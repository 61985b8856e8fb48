using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class ArticlesType : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual bool IsInner { get; set; }
        public virtual long ParentId { get; set; }
        public virtual bool IsSystem { get; set; }
        public virtual int Sort { get; set; }
        // Not stored: the column's latest articles as listed with it.
        public virtual List<Articles> Articles { get { return shownArticles; } }
        private List<Articles> shownArticles = new List<Articles>();
    }
}
