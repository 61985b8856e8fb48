using System;
using System.Collections.Generic;
using System.Linq;

namespace MELVABEX.Models.Entity
{
    public class Category : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual string Code { get; set; }
        public virtual Category Parent { get; set; }
        public virtual long? ParentId { get; set; }
        public virtual int Sort { get; set; }
        public virtual bool Enabled { get; set; }
        public virtual string BrandIds { get; set; }
        public virtual string BrandNames { get; set; }
        public virtual string Path { get; set; }

        /// <summary>The ids of every category below the given one (children, their children, ...), not the category itself.</summary>
        public virtual List<long> GetCategorySubIds(Brivenex.QDF.IDAL.IRepository repository, long categoryId)
        {
            var parents = repository.Queryable<Category>().Where(c => c.InRecycleBin == false).ToList()
                .Where(c => c.Parent != null).Select(c => new { c.Id, ParentId = c.Parent.Id }).ToList();
            var subIds = new List<long>();
            var next = new List<long> { categoryId };
            while (next.Count > 0)
            {
                next = parents.Where(c => next.Contains(c.ParentId) && c.Id != categoryId && !subIds.Contains(c.Id)).Select(c => c.Id).ToList();
                subIds.AddRange(next);
            }
            return subIds;
        }
    }
}
