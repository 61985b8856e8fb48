using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    /// <summary>A category of the knowledge base (a tree by Parent).</summary>
    public class KnowledgeCategory : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual int Sort { get; set; }
        public virtual KnowledgeCategory Parent { get; set; }
        public virtual long? ParentId { get; set; }
        /// <summary>Ids of the ancestors, separated by ';'.</summary>
        public virtual string Parents { get; set; }
        public virtual Group Dept { get; set; }
        public virtual User OwnUser { get; set; }
        public virtual User Creator { get; set; }
        public virtual User Updator { get; set; }
        public virtual DateTime? CrtTime { get; set; }
        /// <summary>Set, with dispose 1, when the category is deleted (KnowledgeController.FormJson's DeleteByIds keeps the row).</summary>
        public virtual bool? Deleted { get; set; }
        public virtual int? dispose { get; set; }
        /// <summary>Who the category is kept for (KnowledgeController.HomeAndNodes: USER, SUBORDINATE) and whose it is ("self" or another's).</summary>
        public virtual string Type { get; set; }
        public virtual string UserType { get; set; }
        public const string USER = "user";
        public const string SUBORDINATE = "subordinate";
        /// <summary>The sub-categories as shown with it (not stored).</summary>
        public IList<KnowledgeCategory> children;

        /// <summary>Deletes the given categories, the sub-categories before their parents.</summary>
        public virtual void DeleteAll(IEnumerable<KnowledgeCategory> categories)
        {
            var repository = Repository ?? MELVABEX.Utils.MELVABEXAppContext.GetQueryFactory().NRepository;
            foreach (var category in System.Linq.Enumerable.OrderBy(categories, c => c.Parent == null))
            {
                repository.Delete(category);
            }
        }
    }
}
