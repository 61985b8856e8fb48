using System;
using System.Collections.Generic;
using System.Linq;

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

        /// <summary>Reloads the shown articles (Articles): the column's five latest outside the recycle bin.</summary>
        public virtual void Refresh()
        {
            shownArticles.Clear();
            shownArticles.AddRange(GetRepository().Queryable<Articles>()
                .Where(a => a.TypeId == Id && a.InRecycleBin == false).OrderByDescending(a => a.AddTime).Take(5).ToList());
        }
    }
}
