// The record verbs, result, searchers, SQL statements and helpers SettingsController.SystemAdmin calls, written from its callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web.Mvc;
using Brivenex.QDF.IDAL;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.SqlCommand;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
    public partial class SettingsController
    {
        private ActionResult JsonResponse(object data)
        {
            var v = data as VResult;
            var ret = v == null ? new SysActionResult { Result = true, Data = data } : new SysActionResult { Result = v.Status == VResultStatus.OK, Message = v.Message, Data = v.Object };
            ret.OnParseEntity += WriteTreeChildren;
            return ret;
        }

        private static void WriteTreeChildren(object sender, ParseEntityEventArgs args)
        {
            var node = args.Entity as Areastat;
            if (node != null && node.children != null) args.JObject.Add("children", JArray.FromObject(node.children));
        }

        private ActionResult JsonResponse(VResultStatus status, object data)
        {
            return new SysActionResult { Result = status == VResultStatus.OK, Message = data as string, Data = data is string ? null : data };
        }

        private ActionResult JsonResponse(int code, string message = null)
        {
            return new SysActionResult { Result = code == 200, Code = code.ToString(), Message = message };
        }

        private static string generateSalt()
        {
            return Guid.NewGuid().ToString("N");
        }
    }

    public enum VResultStatus { OK, FAIL }

    public class VResult
    {
        public VResultStatus Status { get; set; }
        public string Message { get; set; }
        public object Object { get; set; }
    }

    public class PagerFilter
    {
        public int page { get; set; }
        public int pageCount { get; set; }
    }

    public class SystemParamEntItem
    {
        public string SqlServer { get; set; } = ConfigurationManager.AppSettings["SqlServer"];
        public string SqlDatabase { get; set; } = ConfigurationManager.AppSettings["SqlDatabase"];
        public string SqlAccount { get; set; } = ConfigurationManager.AppSettings["SqlAccount"];
        public string SqlPassword { get; set; } = ConfigurationManager.AppSettings["SqlPassword"];
    }

    public class Schema
    {
        public readonly Type EntityType;
        public readonly List<ICriterion> Criteria = new List<ICriterion>();

        public Schema(Type entityType) { EntityType = entityType; }

        public Schema Add(ICriterion criterion)
        {
            Criteria.Add(criterion);
            return this;
        }

        internal string Where(IDictionary<string, object> ps)
        {
            if (Criteria.Count == 0) return "";
            return " where " + string.Join(" and ", Criteria.Select(c =>
            {
                var eq = c as SimpleExpression;
                if (eq == null) throw new NotSupportedException();
                var name = "p" + ps.Count;
                ps[name] = eq.Value;
                return eq.PropertyName + " = @" + name;
            }));
        }
    }

    public class Hql
    {
        public readonly string Where;
        public Hql(string where = "") { Where = where; }
    }

    public enum CBSearchOperator { LIKE }

    public class BasicSearcher
    {
        public string Field { get; set; }
        public CBSearchOperator Operator { get; set; }
        public object Value { get; set; }

        public T Search<T>(T entity) where T : Basic<long>
        {
            var property = typeof(T).GetProperties().FirstOrDefault(p => string.Equals(p.Name, Field, StringComparison.OrdinalIgnoreCase));
            EntityRecords.Conditions(entity).Add(Restrictions.Like(property == null ? Field : property.Name, Convert.ToString(Value), MatchMode.Anywhere));
            return entity;
        }
    }

    public class UserSearcher : BasicSearcher { }

    public static class EntityRecords
    {
        private static readonly ConditionalWeakTable<object, List<ICriterion>> conditions = new ConditionalWeakTable<object, List<ICriterion>>();

        internal static List<ICriterion> Conditions(object entity)
        {
            return conditions.GetOrCreateValue(entity);
        }

        private static ISession Session
        {
            get { return ((Repository)MELVABEXAppContext.GetQueryFactory().NRepository).SessionFactory.GetCurrentSession(); }
        }

        private static ICriteria Criteria(Type type, IEnumerable<ICriterion> criteria)
        {
            var c = Session.CreateCriteria(type).Add(Restrictions.Eq("InRecycleBin", false));
            foreach (var criterion in criteria) c.Add(criterion);
            return c;
        }

        private static ICriteria Like(object entity)
        {
            return Criteria(entity.GetType(), Conditions(entity)).Add(Example.Create(entity).SetPropertySelector(new SetValues()));
        }

        private class SetValues : Example.IPropertySelector
        {
            public bool Include(object value, string name, NHibernate.Type.IType type)
            {
                return value != null && !value.Equals(false) && !value.Equals(DateTime.MinValue) && !(value is ValueType && value is IConvertible && !(value is DateTime) && Convert.ToDecimal(value) == 0);
            }
        }

        public static Schema createCriteria<T>(this T entity) where T : Basic<long>
        {
            return new Schema(entity.GetType());
        }

        public static IList<T> list<T>(this T entity, Schema schema) where T : Basic<long>
        {
            return Criteria(schema.EntityType, schema.Criteria).List<T>();
        }

        public static IList<T> category<T>(this T entity, Schema schema) where T : Basic<long>
        {
            return list(entity, schema);
        }

        public static IList<object> query<T>(this T entity, Schema schema) where T : Basic<long>
        {
            return Criteria(schema.EntityType, schema.Criteria).List<object>();
        }

        public static IList<object> query<T>(this T entity, Hql hql) where T : Basic<long>
        {
            return find(entity, hql).Cast<object>().ToList();
        }

        public static T get<T>(this T entity, long id) where T : Basic<long>
        {
            return (T)MELVABEXAppContext.GetQueryFactory().NRepository.FindById(entity.GetType(), id);
        }

        public static IList<object> find<T>(this T entity) where T : Basic<long>
        {
            return Like(entity).List<object>();
        }

        public static IList<T> find<T>(this T entity, string[] ids) where T : Basic<long>
        {
            return Criteria(entity.GetType(), new[] { Restrictions.In("Id", ids.Select(long.Parse).ToArray()) }).List<T>();
        }

        public static IList<T> find<T>(this T entity, Hql hql) where T : Basic<long>
        {
            return Session.CreateQuery("from " + entity.GetType().Name + " " + hql.Where).List<T>();
        }

        public static IList<T> find<T>(this T entity, int pageIndex, int pageCount, out int total) where T : Basic<long>
        {
            total = Like(entity).SetProjection(Projections.RowCount()).UniqueResult<int>();
            return Like(entity).AddOrder(Order.Asc("Id")).SetFirstResult(pageIndex * pageCount).SetMaxResults(pageCount).List<T>();
        }

        public static void Del<T>(this T entity) where T : Basic<long>
        {
            entity.Delete();
        }

        public static void Reload<T>(this T entity) where T : Basic<long>
        {
            Session.Refresh(entity);
        }

        public static void save<T>(this T entity, T[] entities) where T : Basic<long>
        {
            foreach (var e in entities) e.SaveOrUpdate();
        }

        public static void execute<T>(this T entity, UpdateQuery query) where T : Basic<long>
        {
            query.Execute();
        }
    }

    public class Cnd
    {
        public static Cnd Eq(string left, string right, bool value) { return new Cnd(); }
    }

    public class Scheme
    {
        public Scheme(string table, string alias, JoinType join, Cnd[] on) { }
        public Scheme(string table, string alias, Cnd[] on) { }
    }

    public abstract class TableQuery
    {
        protected readonly string Table;
        protected Schema Filter;
        protected TableQuery(string table) { Table = table; }

        public void WhereAnd(Schema schema) { Filter = schema; }

        protected string Where(IDictionary<string, object> ps) { return Filter == null ? "" : Filter.Where(ps); }

        internal abstract string Sql(IDictionary<string, object> ps);

        public void Execute()
        {
            var ps = new Dictionary<string, object>();
            MELVABEXAppContext.GetQueryFactory().NRepository.Execute(ps, Sql(ps));
        }
    }

    public class UpdateQuery : TableQuery
    {
        private readonly List<KeyValuePair<string, object>> sets = new List<KeyValuePair<string, object>>();
        public UpdateQuery(string table) : base(table) { }

        public UpdateQuery Set(string field, object value)
        {
            sets.Add(new KeyValuePair<string, object>(field, value));
            return this;
        }

        internal override string Sql(IDictionary<string, object> ps)
        {
            var assigns = sets.Select(s => { var n = "p" + ps.Count; ps[n] = s.Value; return s.Key + " = @" + n; }).ToList();
            return "update " + Table + " set " + string.Join(", ", assigns) + Where(ps);
        }
    }

    public class DeleteQuery : TableQuery
    {
        private Models.Entity.SelectQuery keys;
        private string keyField;
        public DeleteQuery(string table) : base(table) { }

        public void Select(Models.Entity.SelectQuery query, string field)
        {
            keys = query[field];
            keyField = field;
        }

        internal override string Sql(IDictionary<string, object> ps)
        {
            return "delete from " + Table + (keys == null ? Where(ps) : " where " + keyField + " in (" + keys.Sql(ps) + ")");
        }
    }

    public class InsertQuery : TableQuery
    {
        private readonly List<string> fields = new List<string>();
        private readonly List<object> values = new List<object>();
        public InsertQuery(string table) : base(table) { }

        public InsertQuery Field(string field) { fields.Add(field); return this; }

        public InsertQuery Param(object value) { values.Add(value); return this; }

        internal override string Sql(IDictionary<string, object> ps)
        {
            var names = values.Select(v => { var n = "p" + ps.Count; ps[n] = v; return "@" + n; }).ToList();
            return "insert into " + Table + " (" + string.Join(", ", fields) + ") values (" + string.Join(", ", names) + ")";
        }
    }

    public class DataAccessHelper
    {
        public static DataAccessHelper CreateDataAccess() { return new DataAccessHelper(); }

        public object ExecuteQuery(Models.Entity.SelectQuery query)
        {
            var ps = new Dictionary<string, object>();
            return DataHelper.Rows(MELVABEXAppContext.GetQueryFactory().NRepository.Find(ps, query.Sql(ps)).Tables[0]).Select(r => new Hashtable(r)).ToArray();
        }
    }

    public static class DataHelper
    {
        public static string DbType { get { return Global.DATABASE_TYPE; } }

        internal static List<Dictionary<string, object>> Rows(DataTable table)
        {
            return table.Rows.Cast<DataRow>().Select(r => table.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => r[c] is DBNull ? null : r[c])).ToList();
        }

        private static DataTable Find(string sql, SqlParameter[] ps)
        {
            var parameters = (ps ?? new SqlParameter[0]).ToDictionary(p => p.ParameterName, p => p.Value);
            return MELVABEXAppContext.GetQueryFactory().NRepository.Find(parameters, sql).Tables[0];
        }

        public static object ExecuteScalar(string sql, SqlParameter[] ps)
        {
            var table = Find(sql, ps);
            return table.Rows.Count == 0 ? null : table.Rows[0][0];
        }

        public static object ExecuteQuery(string sql, SqlParameter[] ps = null)
        {
            return Rows(Find(sql, ps));
        }
    }

    public class DataParams
    {
        public object[] Values { get; set; }

        public IList<object> query(string sql)
        {
            return MELVABEXAppContext.GetQueryFactory().NRepository.Find(sql).Tables[0].Rows.Cast<DataRow>().Select(r => (object)new DataParams { Values = r.ItemArray }).ToList();
        }
    }

    public static class ModuleSqlHelper
    {
        public static DataSet LoadDepartmentData()
        {
            var table = new DataTable();
            table.Columns.Add("Id", typeof(long));
            foreach (var area in new EntityBiz<Area>().FindAll().Where(a => (a.ParentId ?? 0) == 0)) table.Rows.Add(area.Id);
            var ds = new DataSet();
            ds.Tables.Add(table);
            return ds;
        }
    }

    public static class MELVABEXDecrypt
    {
        public static string TlbDecrypt(string text) { return string.IsNullOrEmpty(text) ? text : (string)MELVABEX.Utility.Cryptography.DESCrypto.DESDecrypt(text, "promise", "promise"); }

        public static string TlbEncrypt(string text) { return string.IsNullOrEmpty(text) ? text : (string)MELVABEX.Utility.Cryptography.DESCrypto.DESEncrypt(text, "promise", "promise"); }
    }

    public static class GusService
    {
        public static long AddUserGroupByIDs(long[] userIds, long groupId)
        {
            var factory = MELVABEXAppContext.GetQueryFactory();
            var group = (Group)factory.NRepository.FindById(typeof(Group), groupId);
            long moved = 0;
            foreach (var id in userIds)
            {
                var user = factory.NRepository.FindById(typeof(User), id) as User;
                if (user == null || group == null) continue;
                user.Group = group;
                factory.NRepository.Update(user);
                moved++;
            }
            return moved;
        }
    }
}

namespace MELVABEX.Models.Entity
{
    public class SelectQuery : MELVABEX.Controllers.TableQuery
    {
        private string fields = "*";
        private MELVABEX.Controllers.Scheme[] schemes;
        public SelectQuery(string table) : base(table) { }

        public SelectQuery this[string fields] { get { this.fields = fields; return this; } }

        public SelectQuery From(MELVABEX.Controllers.Scheme[] schemes) { this.schemes = schemes; return this; }

        internal override string Sql(IDictionary<string, object> ps)
        {
            if (schemes != null) throw new NotSupportedException();
            return "select " + fields + " from " + Table + Where(ps);
        }
    }
}
