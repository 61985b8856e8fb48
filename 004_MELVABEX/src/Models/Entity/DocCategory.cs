using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    /// <summary>A category of the document library (a tree by Parent).</summary>
    public class DocCategory : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual int Sort { get; set; }
        public virtual DocCategory Parent { get; set; }
        public virtual long? ParentId { get; set; }
        /// <summary>Ids of the ancestors, separated by ';'.</summary>
        public virtual string Parents { get; set; }
        public virtual int Depth { get; set; }
        public virtual string Path { get; set; }
        public virtual bool IsSystem { get; set; }
        public virtual User LoginUser { get; set; }
        public virtual string Note { get; set; }
        public virtual string Icon { get; set; }
        public virtual bool TreeDropDown { get; set; }
        public virtual bool TreeDragDrop { get; set; }
        /// <summary>1 while the category is in the recycle bin, else 0 (KnowledgeController.DocumentApi).</summary>
        public virtual int? Isdelete { get; set; }
        /// <summary>The kind of tree the category belongs to (KnowledgeController.DocumentApi lists a tree by it).</summary>
        public virtual long? TypeCode { get; set; }
        public virtual string Treeicon { get; set; }
        /// <summary>What the tree node does when clicked, handed to the page with it.</summary>
        public virtual string Action { get; set; }
        /// <summary>The members whose documents the category holds, as GetDocCategory counts them (not stored).</summary>
        public IList<User> Users;
        /// <summary>The sub-categories as shown with it (not stored).</summary>
        public IList<DocCategory> children;

        /// <summary>Saves the category; a parent given without an id (the root) is no parent.</summary>
        public virtual void SetAssociationsDefaultValueToSave()
        {
            if (Parent != null && Parent.Id == 0) Parent = null;
            SaveOrUpdate();
        }

        /// <summary>Deletes the given categories, the sub-categories before their parents.</summary>
        public virtual void DeleteAll(IEnumerable<DocCategory> categories)
        {
            var repository = Repository ?? MELVABEX.Utils.MELVABEXAppContext.GetQueryFactory().NRepository;
            foreach (var category in System.Linq.Enumerable.OrderBy(categories, c => c.Parent == null))
            {
                repository.Delete(category);
            }
        }
    }
}
