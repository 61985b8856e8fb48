using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Text;
using System.Web;

namespace MELVABEX.Utils
{
    /// <summary>The comparison of a filter (SettingsController.OperatorRights).</summary>
    public enum FilterOp
    {
        Eq
    }

    /// <summary>A select statement put together in the order its parts are named: From, joins with On,
    /// filters (each value a parameter), OrderBy, Select (SettingsController.OperatorRights's operator rights).</summary>
    public class SqlBuilder
    {
        private string from;
        private string select = "*";
        private string orderBy;
        private readonly StringBuilder joins = new StringBuilder();
        private readonly List<string> filters = new List<string>();

        public Dictionary<string, object> Parameters { get; } = new Dictionary<string, object>();

        public SqlBuilder From(string table) { from = table; return this; }
        public SqlBuilder InnerJoin(string table) { joins.Append(" inner join ").Append(table); return this; }
        public SqlBuilder RightJoin(string table) { joins.Append(" right join ").Append(table); return this; }
        public SqlBuilder On(string left, string right) { joins.Append(" on ").Append(left).Append(" = ").Append(right); return this; }
        public SqlBuilder OrderBy(string column) { orderBy = column; return this; }
        public SqlBuilder Select(params string[] columns) { select = string.Join(", ", columns); return this; }

        /// <summary>column op value, the value read as a whole number.</summary>
        public SqlBuilder FilterByInt(string column, object value, FilterOp op)
        {
            var name = "p" + Parameters.Count;
            Parameters[name] = Convert.ToInt32(value);
            filters.Add(column + " = @" + name);
            return this;
        }

        public override string ToString()
        {
            var sql = new StringBuilder("select ").Append(select).Append(" from ").Append(from).Append(joins);
            if (filters.Count > 0)
                sql.Append(" where ").Append(string.Join(" and ", filters));
            if (!string.IsNullOrEmpty(orderBy))
                sql.Append(" order by ").Append(orderBy);
            return sql.ToString();
        }
    }

    public static class SqlBuilderExtensions
    {
        /// <summary>The rows of the built statement: as T, each column filling T's property of its name;
        /// as object (dynamic), each row with its columns as members.</summary>
        public static List<T> QuerySql<T>(this ICBCRMQueryFactory factory, Func<SqlBuilder, SqlBuilder> build)
        {
            var sql = build(new SqlBuilder());
            var rows = factory.NRepository.Find(sql.Parameters, sql.ToString()).Tables[0].Rows.Cast<DataRow>();
            if (typeof(T) == typeof(object))
                return rows.Select(r =>
                {
                    IDictionary<string, object> item = new ExpandoObject();
                    foreach (DataColumn column in r.Table.Columns)
                        item[column.ColumnName] = r[column] == DBNull.Value ? null : r[column];
                    return (T)item;
                }).ToList();
            return rows.Select(SqlQuery.RowTo<T>).ToList();
        }

        /// <summary>The first item of each key, in order.</summary>
        public static List<T> DistinctBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> key)
        {
            var seen = new HashSet<object>();
            return source.Where(t => seen.Add((object)key(t) ?? DBNull.Value)).ToList();
        }

        /// <summary>Runs the query into the result's data; a failure goes on to the site's error answer.</summary>
        public static SysActionResult Exec(this SysActionResult ret, Func<object> query = null)
        {
            if (query != null)
                ret.Data = query();
            ret.Result = true;
            return ret;
        }

        public static System.Web.Mvc.ActionResult AsResult(this SysActionResult ret)
        {
            return ret;
        }
    }

    /// <summary>The values of a form-encoded argument string ("Id=3&amp;…").</summary>
    public static class FormModelHelper
    {
        public static NameValueCollection GetParam(string args)
        {
            return HttpUtility.ParseQueryString(args ?? "");
        }
    }
}
