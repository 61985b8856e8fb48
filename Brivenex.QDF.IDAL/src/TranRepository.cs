/*
 * Wraps another IRepository so that writes are queued as closures instead of running at once, then
 * run together by SubmitChange inside one transaction from SessionFactory's current session. Save,
 * Update, Delete, SaveOrUpdate, Execute and ImportTo append to a shared multicast delegate, while
 * Insert and every read call the wrapped repository immediately. The queue lives on the instance,
 * so every caller of one instance adds to the same batch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using NHibernate;

namespace Brivenex.QDF.IDAL
{
    public class TranRepository : ITranRepository
    {
        /// <summary>
        /// Multicast queue of pending writes, where null means empty. The += operator appends in
        /// call order, and invoking the delegate runs each closure but yields only the last one's
        /// return value. So the 0, 1, obj or dt a closure returns matters only when that closure
        /// was queued last.
        /// </summary>
        private Func<object> _invokers;

        /// <summary>
        /// The wrapped repository. Closures read this property when SubmitChange invokes them, not
        /// when they are queued, so replacing it in between redirects the pending writes.
        /// </summary>
        public IRepository Repository
        {
            get;
            set;
        }

        /// <summary>
        /// The factory whose current session carries the SubmitChange transaction.
        /// </summary>
        public ISessionFactory SessionFactory
        {
            get;
            set;
        }

        /// <summary>
        /// Runs every queued write in order in one transaction of the current session and returns
        /// only the last closure's result; returns null when nothing is queued.
        /// </summary>
        public object SubmitChange()
        {
            // An empty queue returns before any session transaction is opened.
            if (_invokers == null)
            {
                return null;
            }

            // The transaction is committed when every write succeeds and rolled back when one
            // throws. The queue is cleared either way, so writes after the failing one are
            // dropped and never rerun.
            var transaction = SessionFactory.GetCurrentSession().BeginTransaction();
            try
            {
                // Runs the closures in the order they were queued; for example, Save then
                // Delete(obj) gives the Delete closure's result, 1.
                var result = _invokers();
                transaction.Commit();
                return result;
            }
            catch
            {
                if (transaction.IsActive)
                {
                    transaction.Rollback();
                }
                // throw; rethrows the original exception unchanged after the rollback attempt.
                throw;
            }
            finally
            {
                // Clearing the queue here lets the same instance start a new batch, and a second
                // SubmitChange with nothing new queued returns null.
                _invokers = null;
                transaction.Dispose();
            }
        }

        public object Save(object obj, object id = null, string entityName = "")
        {
            _invokers += () =>
            {
                id = Repository.Save(obj, id, entityName);
                return obj;
            };

            // Returns the id argument as given, because the closure that assigns Repository.Save's
            // result to the captured id runs only later, in SubmitChange. For example, a call
            // without an id returns null.
            return id;
        }

        public void Update(object obj, string entityName = "", LockMode mode = null)
        {
            // For a reference-type obj, changes made to it after this call and before SubmitChange
            // are what get updated, since the closure holds the reference.
            _invokers += () =>
            {
                Repository.Update(obj, entityName, mode);
                return obj;
            };
        }

        /// <summary>
        /// Queued; like the dictionary overload below, this passes the caller's executor through.
        /// </summary>
        public void Update<TEntity>(Expression<Func<TEntity, TEntity>> props, Expression<Func<TEntity, bool>> predicate = null, string entityName = "", Executor executor = Executor.AdoNet)
        {
            _invokers += () =>
            {
                Repository.Update(props, predicate, entityName, executor);
                return 0;
            };
        }

        public void Delete<T>(IQueryable<T> queryable)
        {
            _invokers += () =>
            {
                Repository.Delete(queryable);
                return queryable;
            };
        }

        public void Delete(object obj, string entityName = "", LockMode mode = null)
        {
            _invokers += () =>
            {
                Repository.Delete(obj, entityName, mode);
                return 1;
            };
        }

        public void Delete(ICollection removeObjs)
        {
            _invokers += () =>
            {
                Repository.Delete(removeObjs);
                return 1;
            };
        }

        public void SaveOrUpdate(object obj)
        {
            _invokers += () =>
            {
                Repository.SaveOrUpdate(obj);
                return obj;
            };
        }

        public void Execute<TParameter>(IDictionary<string, TParameter> parameters, params string[] commands)
        {
            _invokers += () =>
            {
                Repository.Execute(parameters, commands);
                return 0;
            };
        }

        public void Execute(params string[] commands)
        {
            _invokers += () =>
            {
                // Forwards an empty Dictionary<string, object> to the parameterized Execute
                // instead of calling Repository.Execute(commands).
                Repository.Execute(new Dictionary<string, object>(), commands);
                return 0;
            };
        }

        public void ImportTo(DataTable dt, string targetTableName = "")
        {
            _invokers += () =>
            {
                Repository.ImportTo(dt, targetTableName);
                return dt;
            };
        }

        /// <summary>
        /// Reads run at once against the wrapped repository, outside SubmitChange's transaction, so
        /// they do not see writes still waiting in the queue.
        /// </summary>
        public DataSet Find<TPValue>(IDictionary<string, TPValue> parameters, bool autoMathPrefix, params string[] commands)
        {
            return Repository.Find(parameters, autoMathPrefix, commands);
        }

        public DataSet Find<TPValue>(IDictionary<string, TPValue> parameters, params string[] commands)
        {
            return Repository.Find(parameters, true, commands);
        }

        public DataSet Find(params string[] commands)
        {
            return Repository.Find(new Dictionary<string, object>(), true, commands);
        }

        public IEnumerable<TEntity> Find<TEntity>(string hql, IDictionary<string, object> parameters, int? page = null, int? limit = null)
        {
            return Repository.Find<TEntity>(hql, parameters, page, limit);
        }

        public object FindById(Type type, object id, LockMode mode = null)
        {
            return Repository.FindById(type, id, mode);
        }

        public IQueryable<T> Queryable<T>(string entityName = "", string alias = "", string input = "")
        {
            return Repository.Queryable<T>(entityName, alias, input);
        }

        /// <summary>
        /// Queued, and passes the caller's executor through.
        /// </summary>
        public void Update<TEntity>(IDictionary<string, object> props, Expression<Func<TEntity, bool>> predicate = null, string entityName = "", Executor executor = Executor.AdoNet)
        {
            _invokers += () =>
            {
                Repository.Update(props, predicate, entityName, executor);
                return 0;
            };
        }


        public void Insert<TEntity>(Expression<Func<TEntity, TEntity>> props, string entityName = "")
        {
            // Unlike the other writes, Insert is not queued: it runs at call time, ahead of any
            // pending queued writes and outside SubmitChange's transaction.
            Repository.Insert(props, entityName);
        }

        public void Insert<TEntity>(IDictionary<string, object> props, string entityName = "")
        {
            // The explicit type argument is needed because TEntity cannot be inferred from a
            // dictionary argument.
            Repository.Insert<TEntity>(props, entityName);
        }
    }
}
