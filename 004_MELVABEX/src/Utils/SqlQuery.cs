using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Brivenex.QDF.IDAL;

namespace MELVABEX.Utils
{
    /// <summary>factory.Create(): plain SQL over the request's repository (ProductController.WarningsAndTransfers).</summary>
    public static class SqlQueryExtensions
    {
        public static SqlQuery Create(this ICBCRMQueryFactory factory)
        {
            return new SqlQuery(factory.NRepository);
        }
    }

    public class SqlQuery
    {
        private readonly IRepository _repository;

        public SqlQuery(IRepository repository)
        {
            _repository = repository;
        }

        public DataSet RunSql(string sql)
        {
            return _repository.Find(sql);
        }

        /// <summary>The rows of the SQL (a bare "from …" clause selects every column), one page when both
        /// page values are given: as T, each column filling T's property of its name; as object, the first column.</summary>
        public List<T> Find<T>(string sql, IDictionary<string, object> parameters, int? pageIndex, int? pageSize)
        {
            var text = sql.TrimStart().StartsWith("from", StringComparison.OrdinalIgnoreCase) ? "select * " + sql : sql;
            if (pageIndex.HasValue && pageSize.HasValue)
                text += " limit " + ((pageIndex.Value - 1) * pageSize.Value) + ", " + pageSize.Value;
            var rows = _repository.Find(parameters, text).Tables[0].Rows.Cast<DataRow>();
            if (typeof(T) == typeof(object))
                return rows.Select(r => (T)r[0]).ToList();
            return rows.Select(RowTo<T>).ToList();
        }

        /// <summary>A row as T, each column filling T's property of its name.</summary>
        public static T RowTo<T>(DataRow r)
        {
            var item = Activator.CreateInstance<T>();
            foreach (DataColumn column in r.Table.Columns)
            {
                var property = typeof(T).GetProperty(column.ColumnName);
                if (property != null && property.CanWrite && r[column] != DBNull.Value)
                    property.SetValue(item, Convert.ChangeType(r[column], Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType));
            }
            return item;
        }
    }

    /// <summary>The answer to a member without the right an action checks.</summary>
    public static class CommonHelper
    {
        public const string NoAuthorityMessage = "你没有相关操作权限";
    }
}
