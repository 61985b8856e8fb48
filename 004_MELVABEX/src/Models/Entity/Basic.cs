using System;
using Brivenex.QDF.IDAL;

namespace MELVABEX.Models.Entity
{
    /// <summary>
    /// Common base of the entities: key, who added the record and when, and the recycle-bin flag.
    /// The events let domain handlers (IDomainEvents) follow an entity's life cycle.
    /// </summary>
    public abstract class Basic<T>
    {
        public virtual T Id { get; set; }

        public virtual User AddBy { get; set; }

        public virtual DateTime? AddTime { get; set; }

        public virtual bool InRecycleBin { get; set; }

        /// <summary>Repository the record saves itself through (not stored).</summary>
        public IRepository Repository;

        public virtual void SetRepository(IRepository repository)
        {
            Repository = repository;
        }

        public virtual object Save(object id = null)
        {
            return Repository.Save(this, id);
        }

        public virtual void Update()
        {
            Repository.Update(this);
        }

        public virtual event EventHandler SaveBefore;
        public virtual event EventHandler SaveAfter;
        public virtual event EventHandler UpdateBefore;
        public virtual event EventHandler UpdateAfter;
        public virtual event EventHandler MoveToRecycleBinBefore;
        public virtual event EventHandler MoveToRecycleBinAfter;
        public virtual event EventHandler DelBefore;
        public virtual event EventHandler DelAfter;
    }
}
