using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using NHibernate;
using NHibernate.Persister.Entity;
using NHibernate.Engine;
using Brivenex.QDF.LinqToHqlProvider;
using Brivenex.QDF.LinqToHqlProvider.Provider;

namespace Brivenex.QDF.IDAL
{
    /// <summary>
    /// NHibernate implementation of IRepository on the current session of SessionFactory (bound by
    /// a session scope). A write made outside a transaction runs in one of its own and is committed
    /// at once; inside a transaction (TranRepository.SubmitChange) it joins that transaction.
    /// </summary>
    public class Repository : IRepository
    {
        public ISessionFactory SessionFactory
        {
            get;
            set;
        }

        /// <summary>
        /// Bulk loader used by ImportTo.
        /// </summary>
        public IImport Import
        {
            get;
            set;
        }

        protected ISession Session
        {
            get { return SessionFactory.GetCurrentSession(); }
        }

        public object Save(object obj, object id = null, string entityName = "")
        {
            return Write(s =>
            {
                if (id == null)
                {
                    return string.IsNullOrEmpty(entityName) ? s.Save(obj) : s.Save(entityName, obj);
                }
                if (string.IsNullOrEmpty(entityName))
                {
                    s.Save(obj, id);
                }
                else
                {
                    s.Save(entityName, obj, id);
                }
                return id;
            });
        }

        public void Update(object obj, string entityName = "", LockMode mode = null)
        {
            Write(s =>
            {
                if (Held(s, obj, entityName) != null)
                {
                    obj = string.IsNullOrEmpty(entityName) ? s.Merge(obj) : s.Merge(entityName, obj);
                }
                else if (string.IsNullOrEmpty(entityName))
                {
                    s.Update(obj);
                }
                else
                {
                    s.Update(entityName, obj);
                }
                if (mode != null)
                {
                    s.Lock(obj, mode);
                }
                return obj;
            });
        }

        /// <summary>
        /// props is a member initialisation (x => new T { A = v, ... }); each value is evaluated
        /// once, so it must not depend on the row.
        /// </summary>
        public void Update<TEntity>(Expression<Func<TEntity, TEntity>> props, Expression<Func<TEntity, bool>> predicate = null, string entityName = "", Executor executor = Executor.AdoNet)
        {
            var values = ((MemberInitExpression)props.Body).Bindings.Cast<MemberAssignment>()
                .ToDictionary(b => b.Member.Name, b => Expression.Lambda(b.Expression).Compile().DynamicInvoke());
            Update<TEntity>(values, predicate, entityName, executor);
        }

        /// <summary>
        /// One bulk UPDATE of the rows the predicate selects. Orm runs it as HQL; AdoNet loads the
        /// ids of those rows and runs SQL against the mapped table and columns.
        /// </summary>
        public void Update<TEntity>(IDictionary<string, object> props, Expression<Func<TEntity, bool>> predicate = null, string entityName = "", Executor executor = Executor.AdoNet)
        {
            var query = Queryable<TEntity>(entityName);
            if (predicate != null)
            {
                query = query.Where(predicate);
            }
            var provider = (HqlProvider)query.Provider;
            var from = Regex.Match(provider.GetQueryText(query.Expression), @"^FROM (\S+) (\S+) (WHERE .*)$", RegexOptions.Singleline);
            string entity = from.Groups[1].Value, alias = from.Groups[2].Value, where = from.Groups[3].Value;
            var names = props.Keys.ToList();
            Write(s =>
            {
                if (executor == Executor.Orm)
                {
                    var parameters = new Dictionary<string, object>(provider.Parms);
                    for (int i = 0; i < names.Count; i++)
                    {
                        parameters["_set" + i] = props[names[i]];
                    }
                    string set = string.Join(", ", names.Select((n, i) => alias + "." + n + " = :_set" + i));
                    return Bind(s.CreateQuery("UPDATE " + entity + " " + alias + " SET " + set + " " + where), parameters).ExecuteUpdate();
                }
                var persister = (AbstractEntityPersister)s.SessionFactory.GetClassMetadata(typeof(TEntity));
                var ids = Bind(s.CreateQuery("SELECT " + alias + "." + persister.IdentifierPropertyName + " FROM " + entity + " " + alias + " " + where), provider.Parms).List<object>();
                if (ids.Count == 0)
                {
                    return 0;
                }
                var sqlParameters = new Dictionary<string, object>();
                for (int i = 0; i < names.Count; i++)
                {
                    sqlParameters["set" + i] = props[names[i]];
                }
                for (int i = 0; i < ids.Count; i++)
                {
                    sqlParameters["id" + i] = ids[i];
                }
                string sql = "UPDATE " + persister.TableName
                    + " SET " + string.Join(", ", names.Select((n, i) => persister.GetPropertyColumnNames(n)[0] + " = @set" + i))
                    + " WHERE " + persister.IdentifierColumnNames[0] + " IN (" + string.Join(", ", ids.Select((id, i) => "@id" + i)) + ")";
                using (var command = Command(s, sql, sqlParameters, true))
                {
                    return command.ExecuteNonQuery();
                }
            });
        }

        /// <summary>
        /// Saves a new TEntity built from the member initialisation.
        /// </summary>
        public void Insert<TEntity>(Expression<Func<TEntity, TEntity>> props, string entityName = "")
        {
            Save(props.Compile()(default(TEntity)), null, entityName);
        }

        /// <summary>
        /// Saves a new TEntity whose properties are set from props (property name to value).
        /// </summary>
        public void Insert<TEntity>(IDictionary<string, object> props, string entityName = "")
        {
            var entity = Activator.CreateInstance<TEntity>();
            foreach (var prop in props)
            {
                typeof(TEntity).GetProperty(prop.Key).SetValue(entity, prop.Value);
            }
            Save(entity, null, entityName);
        }

        /// <summary>
        /// One bulk DELETE (HQL) of every record the query selects; no cascades.
        /// </summary>
        public void Delete<T>(IQueryable<T> queryable)
        {
            var provider = (HqlProvider)queryable.Provider;
            string hql = provider.GetQueryText(queryable.Expression);
            Write(s => Bind(s.CreateQuery("DELETE " + hql), provider.Parms).ExecuteUpdate());
        }

        public void Delete(object obj, string entityName = "", LockMode mode = null)
        {
            Write(s =>
            {
                obj = Held(s, obj, entityName) ?? obj;
                if (mode != null)
                {
                    s.Lock(obj, mode);
                }
                if (string.IsNullOrEmpty(entityName))
                {
                    s.Delete(obj);
                }
                else
                {
                    s.Delete(entityName, obj);
                }
                return obj;
            });
        }

        public void Delete(ICollection removeObjs)
        {
            Write(s =>
            {
                foreach (var obj in removeObjs)
                {
                    s.Delete(Held(s, obj, "") ?? obj);
                }
                return removeObjs;
            });
        }

        public void SaveOrUpdate(object obj)
        {
            Write(s =>
            {
                if (Held(s, obj, "") != null)
                {
                    return s.Merge(obj);
                }
                s.SaveOrUpdate(obj);
                return obj;
            });
        }

        /// <summary>
        /// Runs each command through ADO.NET on the session's connection, in its transaction;
        /// parameters are named without the "@" prefix, which is added.
        /// </summary>
        public void Execute<TParameter>(IDictionary<string, TParameter> parameters, params string[] commands)
        {
            Write(s =>
            {
                foreach (var commandText in commands)
                {
                    using (var command = Command(s, commandText, parameters, true))
                    {
                        command.ExecuteNonQuery();
                    }
                }
                return null;
            });
        }

        public void Execute(params string[] commands)
        {
            Execute(new Dictionary<string, object>(), commands);
        }

        public void ImportTo(DataTable dt, string targetTableName = "")
        {
            Write(s =>
            {
                using (var command = s.Connection.CreateCommand())
                {
                    s.Transaction.Enlist(command);
                    Import.ImportTo(s.Connection, command.Transaction, dt, string.IsNullOrEmpty(targetTableName) ? dt.TableName : targetTableName);
                }
                return dt;
            });
        }

        /// <summary>
        /// One DataTable per result set of each command. With autoMathPrefix the "@" prefix is added
        /// to the parameter names.
        /// </summary>
        public DataSet Find<TPValue>(IDictionary<string, TPValue> parameters, bool autoMathPrefix, params string[] commands)
        {
            var session = Session;
            var dataSet = new DataSet();
            foreach (var commandText in commands)
            {
                using (var command = Command(session, commandText, parameters, autoMathPrefix))
                using (var reader = command.ExecuteReader())
                {
                    while (!reader.IsClosed)
                    {
                        var table = new DataTable();
                        table.Load(reader);
                        dataSet.Tables.Add(table);
                    }
                }
            }
            return dataSet;
        }

        public DataSet Find<TPValue>(IDictionary<string, TPValue> parameters, params string[] commands)
        {
            return Find(parameters, true, commands);
        }

        public DataSet Find(params string[] commands)
        {
            return Find(new Dictionary<string, object>(), true, commands);
        }

        /// <summary>
        /// page is 1-based; paging applies only when both page and limit are given.
        /// </summary>
        public IEnumerable<TEntity> Find<TEntity>(string hql, IDictionary<string, object> parameters, int? page = null, int? limit = null)
        {
            var query = Bind(Session.CreateQuery(hql), parameters);
            if (page.HasValue && limit.HasValue)
            {
                query.SetFirstResult((page.Value - 1) * limit.Value);
                query.SetMaxResults(limit.Value);
            }
            return query.List<TEntity>();
        }

        public object FindById(Type type, object id, LockMode mode = null)
        {
            return mode == null ? Session.Get(type, id) : Session.Get(type, id, mode);
        }

        /// <summary>
        /// A query of part 003 on the current session. The context is not disposed: that would close
        /// the session.
        /// </summary>
        public IQueryable<T> Queryable<T>(string entityName = "", string alias = "", string input = "")
        {
            return new QueryHqlContext(Session).CreateQuery<T>(entityName, alias, input);
        }

        /// <summary>
        /// Runs work in the session's transaction, or in a new one committed at once when none is
        /// active (rolled back by Dispose if work throws).
        /// </summary>
        public object Write(Func<ISession, object> work)
        {
            var session = Session;
            if (session.Transaction.IsActive)
            {
                return work(session);
            }
            using (var transaction = session.BeginTransaction())
            {
                var result = work(session);
                transaction.Commit();
                return result;
            }
        }

        /// <summary>
        /// The record of obj's id that the session already holds when it is another object than obj
        /// (a posted copy of a record the request has loaded): writes of obj go to that record.
        /// </summary>
        private static object Held(ISession s, object obj, string entityName)
        {
            var session = s.GetSessionImplementation();
            if (s.Contains(obj))
            {
                return null;
            }
            var persister = session.GetEntityPersister(string.IsNullOrEmpty(entityName) ? null : entityName, obj);
            var id = persister.GetIdentifier(obj);
            if (id == null || persister.IsTransient(obj, session) == true)
            {
                return null;
            }
            var held = session.PersistenceContext.GetEntity(session.GenerateEntityKey(id, persister));
            return held != null && !ReferenceEquals(held, obj) ? held : null;
        }

        private static IQuery Bind(IQuery query, IDictionary<string, object> parameters)
        {
            foreach (var parameter in parameters ?? new Dictionary<string, object>())
            {
                var list = parameter.Value as ICollection;
                if (list != null)
                {
                    query.SetParameterList(parameter.Key, list);
                }
                else
                {
                    query.SetParameter(parameter.Key, parameter.Value);
                }
            }
            return query;
        }

        private static DbCommand Command<TPValue>(ISession session, string commandText, IDictionary<string, TPValue> parameters, bool autoMathPrefix)
        {
            var command = session.Connection.CreateCommand();
            command.CommandText = commandText;
            session.Transaction.Enlist(command);
            foreach (var parameter in parameters)
            {
                var dbParameter = command.CreateParameter();
                dbParameter.ParameterName = autoMathPrefix && !parameter.Key.StartsWith("@") ? "@" + parameter.Key : parameter.Key;
                dbParameter.Value = (object)parameter.Value ?? DBNull.Value;
                command.Parameters.Add(dbParameter);
            }
            return command;
        }
    }
}
