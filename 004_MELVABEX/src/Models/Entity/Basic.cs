using System;
using Brivenex.QDF.IDAL;

namespace MELVABEX.Models.Entity
{
    /// <summary>
    /// Common base of the entities: key, who added the record and when, and the recycle-bin flag.
    /// The events let domain handlers (IDomainEvents) follow an entity's life cycle.
    /// </summary>
    public abstract class Basic<T> : NHibernate.Classic.ILifecycle
    {
        public virtual T Id { get; set; }

        public virtual User AddBy { get; set; }

        public virtual DateTime? AddTime { get; set; }

        public virtual bool InRecycleBin { get; set; }

        /// <summary>Repository the record saves itself through (not stored).</summary>
        public IRepository Repository;

        /// <summary>The repository set on the record, else the application's.</summary>
        protected IRepository GetRepository()
        {
            return Repository ?? MELVABEX.Utils.MELVABEXAppContext.GetQueryFactory().NRepository;
        }

        public virtual void SetRepository(IRepository repository)
        {
            Repository = repository;
        }

        /// <summary>
        /// Inserts a new record; a record of a stored id (and no id given) is updated instead.
        /// </summary>
        public virtual object Save(object id = null)
        {
            var repository = GetRepository();
            if (id == null && !Equals(Id, default(T)) && repository.FindById(GetType(), Id) != null)
            {
                repository.Update(this);
                return Id;
            }
            return repository.Save(this, id);
        }

        /// <summary>
        /// Every insert of a record, whichever way the code saves it: its adder and time, where the code
        /// set none, are the signed-in member (none for start-up and background jobs) and now.
        /// </summary>
        NHibernate.Classic.LifecycleVeto NHibernate.Classic.ILifecycle.OnSave(NHibernate.ISession s)
        {
            AddTime = AddTime ?? DateTime.Now;
            var member = AddBy == null && System.Web.HttpContext.Current != null ? MELVABEX.Utils.MELVABEXSessionManager.Identity(null) : null;
            if (member != null)
            {
                AddBy = s.Get<User>(member.Current.Id);
            }
            return NHibernate.Classic.LifecycleVeto.NoVeto;
        }

        NHibernate.Classic.LifecycleVeto NHibernate.Classic.ILifecycle.OnUpdate(NHibernate.ISession s)
        {
            return NHibernate.Classic.LifecycleVeto.NoVeto;
        }

        NHibernate.Classic.LifecycleVeto NHibernate.Classic.ILifecycle.OnDelete(NHibernate.ISession s)
        {
            return NHibernate.Classic.LifecycleVeto.NoVeto;
        }

        void NHibernate.Classic.ILifecycle.OnLoad(NHibernate.ISession s, object id)
        {
        }

        public virtual void Update()
        {
            GetRepository().Update(this);
        }

        /// <summary>Saves a new record or updates a stored one, through the application's repository when none was set.</summary>
        public virtual void SaveOrUpdate()
        {
            GetRepository().SaveOrUpdate(this);
        }

        public virtual void Delete()
        {
            GetRepository().Delete(this);
        }

        /// <summary>Moves the stored record of this id to the recycle bin (InRecycleBin = true).</summary>
        public virtual void MoveToRecycleBin()
        {
            MoveToRecycleBin(new[] { (long)(object)Id });
        }

        /// <summary>Moves the stored records of this type with the given ids to the recycle bin.</summary>
        public virtual void MoveToRecycleBin(System.Collections.Generic.IEnumerable<long> ids)
        {
            var repository = GetRepository();
            foreach (var id in ids ?? new long[0])
            {
                var stored = repository.FindById(GetType(), id) as Basic<T>;
                if (stored == null) continue;
                stored.InRecycleBin = true;
                repository.Update(stored);
            }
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
