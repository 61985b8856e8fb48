// The query layer OfficeController.GoodsWorkflow reads entities through: a query over the factory's Query<T>() that collects conditions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Caching;
using MELVABEX.Models.Entity;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Utils
{
    public class EntityQuery<T> where T : Basic<long>
    {
        private IQueryable<T> query;

        public EntityQuery(ICBCRMQueryFactory factory)
        {
            query = factory.Query<T>();
        }

        public EntityQuery<T> Where(Expression<Func<T, bool>> predicate)
        {
            query = query.Where((Expression<Func<T, bool>>)new CallsEvaluated().Visit(predicate));
            return this;
        }

        internal class CallsEvaluated : ExpressionVisitor
        {
            public override Expression Visit(Expression node)
            {
                if ((node is MethodCallExpression || node is NewExpression || node != null && node.NodeType == ExpressionType.Convert) && !new RowUse().Finds(node))
                    return Expression.Constant(Expression.Lambda(node).Compile().DynamicInvoke(), node.Type);
                return base.Visit(node);
            }
        }

        private class RowUse : ExpressionVisitor
        {
            private bool found;

            public bool Finds(Expression node)
            {
                Visit(node);
                return found;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                found = true;
                return node;
            }
        }

        public EntityQuery<T> OrderBy<TKey>(Expression<Func<T, TKey>> key, bool ascending)
        {
            query = ascending ? query.OrderBy(key) : query.OrderByDescending(key);
            return this;
        }

        public EntityQuery<T> Top(int count)
        {
            query = query.Take(count);
            return this;
        }

        public IQueryable<TResult> SelectList<TResult>(Func<IQueryable<T>, IQueryable<TResult>> select)
        {
            return select(query);
        }

        public SearchColumns<T> SearchColumn(Action<SearchColumns<T>> set)
        {
            var columns = new SearchColumns<T>(this);
            set(columns);
            return columns;
        }

        public List<T> List()
        {
            return query.ToList();
        }

        public List<T> ListResult()
        {
            return List();
        }

        public T UniqueResult()
        {
            return query.ToList().FirstOrDefault();
        }

        public T UniqueResult(object id)
        {
            var key = Convert.ToInt64(id);
            return Where(c => c.Id == key).UniqueResult();
        }

        public List<T> CreateEntities(string json, Action<T> each)
        {
            var token = JToken.Parse(json);
            var list = token is JArray ? token.ToObject<List<T>>() : new List<T> { token.ToObject<T>() };
            return list.CreateEntities(each);
        }

        public List<T> CreateEntities(Action<T> each)
        {
            return List().CreateEntities(each);
        }

        public List<T> Take(Action<T> each)
        {
            return CreateEntities(each);
        }
    }

    public class SearchColumns<T> where T : Basic<long>
    {
        private readonly EntityQuery<T> query;
        private readonly List<Expression<Func<T, object>>> columns = new List<Expression<Func<T, object>>>();

        public SearchColumns(EntityQuery<T> query)
        {
            this.query = query;
        }

        public SearchColumns<T> Set(Expression<Func<T, object>> column)
        {
            columns.Add(column);
            return this;
        }

        public EntityQuery<T> Search(string key)
        {
            if (string.IsNullOrEmpty(key) || columns.Count == 0) return query;
            var row = Expression.Parameter(typeof(T), "c");
            Expression match = null;
            foreach (var column in columns)
            {
                var body = column.Body is UnaryExpression ? ((UnaryExpression)column.Body).Operand : column.Body;
                body = new ParameterSwap(column.Parameters[0], row).Visit(body);
                var text = body.Type == typeof(string) ? body : Expression.Convert(body, typeof(string));
                var contains = Expression.Call(text, typeof(string).GetMethod("Contains", new[] { typeof(string) }), Expression.Constant(key));
                match = match == null ? contains : Expression.OrElse(match, contains);
            }
            return query.Where(Expression.Lambda<Func<T, bool>>(match, row));
        }
    }

    /// <summary>Puts one lambda parameter in place of another (the queries that join or rewrite predicates).</summary>
    internal class ParameterSwap : ExpressionVisitor
    {
        private readonly ParameterExpression from, to;

        public ParameterSwap(ParameterExpression from, ParameterExpression to)
        {
            this.from = from;
            this.to = to;
        }

        protected override Expression VisitParameter(ParameterExpression node)
        {
            return node == from ? to : node;
        }
    }

    public static class EntityQueryExtensions
    {
        public static EntityQuery<T> CreateQuery<T>(this ICBCRMQueryFactory factory) where T : Basic<long>
        {
            return new EntityQuery<T>(factory);
        }

        public static List<T> CreateEntities<T>(this IEnumerable<T> entities, Action<T> each)
        {
            var list = entities.ToList();
            list.ForEach(each);
            return list;
        }

        public static T UniqueResult<T>(this IQueryable<T> query)
        {
            return query.ToList().FirstOrDefault();
        }

        public static void Update<T, TProps>(this T entity, Expression<Func<T, TProps>> props) where T : Basic<long>
        {
            entity.Update();
        }

        public static SysActionResult ToJsonResult<T>(this IEnumerable<T> list)
        {
            var ret = new SysActionResult { Result = true, Data = list.ToList() };
            ret.OnParseProp += (sender, e) =>
            {
                if (e.Val is T) e.Handled = true;
            };
            return ret;
        }

        public static SysActionResult OnParsePropVal(this SysActionResult ret, EventHandler<ParsePropEventArgs> handler)
        {
            ret.OnParseProp += (sender, e) =>
            {
                if (e.Handled || e.JObject == null || e.JObject[e.PropName] != null || e.Val is IEnumerable && !(e.Val is string)) return;
                var val = e.Val == null || TypeConverterAccepts(e.Val) ? (JToken)new JValue(e.Val) : Scalars(e.Val);
                var args = new ParsePropEventArgs(e.Entity, e.JObject, val, e.PropName, e.Property);
                handler(sender, args);
                if (args.Handled || e.JObject[e.PropName] != null) e.Handled = true;
            };
            return ret;
        }

        public static SysActionResult OnParseEntityList(this SysActionResult ret, Action<SysActionResult, ParseEntityEventArgs> handler)
        {
            ret.OnParseEntity += (sender, e) =>
            {
                var list = ret.Data as IList;
                if (list != null && e.Entity != null && list.Contains(e.Entity)) handler(ret, e);
            };
            return ret;
        }

        public static decimal ToDecimal(this object value)
        {
            return value == null || value is string && (string)value == "" ? 0m : Convert.ToDecimal(value);
        }

        private static JObject Scalars(object entity)
        {
            var json = new JObject();
            foreach (var prop in NHibernate.NHibernateUtil.GetClass(entity).GetProperties())
            {
                var val = prop.GetIndexParameters().Length == 0 ? prop.GetValue(entity, null) : null;
                if (val == null || TypeConverterAccepts(val)) json[prop.Name] = new JValue(val);
            }
            return json;
        }

        private static bool TypeConverterAccepts(object val)
        {
            return System.ComponentModel.TypeDescriptor.GetConverter(val).CanConvertFrom(typeof(string));
        }
    }

    public static class TwiceData
    {
        public static object Get(string key)
        {
            return MemoryCache.Default.Get(key);
        }

        public static object Get(string key, Func<object> load)
        {
            var val = MemoryCache.Default.Get(key);
            if (val == null)
            {
                val = load();
                if (val != null) MemoryCache.Default.Set(key, val, ObjectCache.InfiniteAbsoluteExpiration);
            }
            return val;
        }
    }
}
