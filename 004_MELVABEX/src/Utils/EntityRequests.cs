using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Brivenex.QDF.IDAL;
using MELVABEX.Models.Entity;

namespace MELVABEX.Utils
{
    /// <summary>The entity a by-name request (ToolsController.MessageTemplates) saved or failed on, and the error of a failure.</summary>
    public class EntityEventArgs : EventArgs
    {
        public object Entity { get; set; }

        public Exception Error { get; set; }

        public bool Handled { get; set; }
    }

    /// <summary>An error a request answers with its message.</summary>
    public class SysError : Exception
    {
        public SysError(string message)
            : base(message)
        {
        }
    }

    /// <summary>The record a request names doesn't exist.</summary>
    public class NoEntityException : Exception
    {
        public NoEntityException()
            : base("NoEntity")
        {
        }
    }

    /// <summary>
    /// Stand-in for the program's resource texts (kept hidden, never decoded): each key answers with its own name.
    /// </summary>
    public static class ResourceHelper
    {
        public static string GetValue(string key)
        {
            return key;
        }
    }

    /// <summary>The lock the backup files are deleted under (ToolsController.MessageTemplates).</summary>
    public static class CacheSyncHelper
    {
        public static readonly object Sync = new object();
    }

    /// <summary>The handles registered for operation errors (ToolsController.MessageTemplates's reset), called in order by Handle.</summary>
    public class ExceptionManager
    {
        private static readonly ExceptionManager instance = new ExceptionManager();
        private readonly List<CommonOperationHandle> handles = new List<CommonOperationHandle>();

        public static ExceptionManager Instance()
        {
            return instance;
        }

        public void RegisterHandle(CommonOperationHandle handle)
        {
            lock (handles) handles.Add(handle);
        }

        public void Handle(object entity)
        {
            lock (handles) handles.ForEach(h => h.Operation(entity));
        }
    }

    /// <summary>An operation run on the entity an error concerns.</summary>
    public class CommonOperationHandle
    {
        public Action<object> Operation { get; private set; }

        public CommonOperationHandle(Action<object> operation)
        {
            Operation = operation;
        }
    }

    /// <summary>The program's clock: now, as ISO text or in a named format ("UTC Unit": Unix seconds, "Standard DataTime": yyyy-MM-dd HH:mm:ss).</summary>
    public class MELVABEXDateTime
    {
        private readonly DateTime value;

        private MELVABEXDateTime(DateTime value)
        {
            this.value = value;
        }

        public static MELVABEXDateTime Now
        {
            get { return new MELVABEXDateTime(DateTime.Now); }
        }

        public string IsoString
        {
            get { return value.ToString("s"); }
        }

        public string ToString(string format)
        {
            if (format == "UTC Unit")
                return ((long)(value.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString();
            if (format == "Standard DataTime")
                return value.ToString("yyyy-MM-dd HH:mm:ss");
            return value.ToString(format);
        }
    }

    /// <summary>Conditions of a repository query: a property compared with a value.</summary>
    public class CustomQuery
    {
        public class Condition
        {
            public string Property { get; private set; }
            public string Operator { get; private set; }
            public object Value { get; private set; }

            public static Condition Where(string property)
            {
                return new Condition { Property = property };
            }

            /// <summary>Property >= value.</summary>
            public Condition EqGt(object value)
            {
                Operator = ">=";
                Value = value;
                return this;
            }
        }
    }

    /// <summary>
    /// The repository forms ToolsController.MessageTemplates calls: reading one record by id or by SQL, a query with conditions,
    /// updating only some properties of records, and an HQL statement with a list parameter.
    /// </summary>
    public static class EntityRepositoryExtensions
    {
        public static T QueryOne<T>(this IRepository repository, object id)
        {
            return (T)repository.FindById(typeof(T), id);
        }

        /// <summary>The record of the first row the SQL gives (its Id column), or null.</summary>
        public static T QueryOne<T>(this IRepository repository, string sql) where T : class
        {
            var rows = repository.Find(sql).Tables[0].Rows;
            return rows.Count == 0 ? null : (T)repository.FindById(typeof(T), Convert.ToInt64(rows[0]["Id"]));
        }

        /// <summary>The records of the type that meet every condition of both lists, by Id.</summary>
        public static IList<T> Query<T>(this IRepository repository, Type type, object select, string where, List<CustomQuery.Condition> conditions, List<CustomQuery.Condition> more)
        {
            var hql = "from " + type.FullName + " t " + where;
            var parameters = new Dictionary<string, object>();
            foreach (var condition in (conditions ?? new List<CustomQuery.Condition>()).Concat(more ?? new List<CustomQuery.Condition>()))
            {
                var name = "p" + parameters.Count;
                hql += " and t." + condition.Property + " " + condition.Operator + " :" + name;
                parameters[name] = condition.Value;
            }
            return repository.Find<T>(hql + " order by t.Id", parameters).ToList();
        }

        /// <summary>Writes the named properties of each record onto its stored copy (not Id).</summary>
        public static void Update<T>(this IRepository repository, IEnumerable<T> records, string[] props) where T : Basic<long>
        {
            foreach (var record in records)
            {
                var stored = repository.FindById(typeof(T), record.Id);
                if (stored == null) continue;
                foreach (var prop in props.Where(p => p != "Id"))
                {
                    var property = typeof(T).GetProperty(prop);
                    property.SetValue(stored, property.GetValue(record, null), null);
                }
                repository.Update(stored);
            }
        }

        /// <summary>Updates the named properties of every record the map holds (null entries are left alone).</summary>
        public static void BulkUpdate<T>(this IRepository repository, IDictionary<long, T> records, string[] props) where T : Basic<long>
        {
            repository.Update(records.Values.Where(r => r != null), props);
        }

        /// <summary>Runs an HQL statement with one (list) parameter at once.</summary>
        public static int Update(this IRepository repository, string hql, string name, object value)
        {
            var tran = repository as TranRepository;
            var session = ((Repository)(tran != null ? tran.Repository : repository)).SessionFactory.GetCurrentSession();
            var query = session.CreateQuery(hql);
            if (value is IEnumerable && !(value is string))
                query.SetParameterList(name, ((IEnumerable)value).Cast<object>().ToList());
            else
                query.SetParameter(name, value);
            return query.ExecuteUpdate();
        }
    }
}
