/*
 * Adds query operators the standard LINQ set lacks or that take string keys, plus two paging
 * helpers. Most operators compute nothing: they wrap the current expression in a call node
 * pointing back at the operator itself and hand it to the source's provider. The provider then
 * meets each operator as its MethodInfo plus arguments. Fetch, QueryGroupBy and the ordering
 * operators use CreateQuery and stay deferred, while Count, LongCount, Sum and Average use Execute
 * and run at once. One ToPagers runs a paged query and reads the total the HqlProvider recorded
 * while listing it; the other pages a sequence in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Brivenex.QDF.Core;
using Brivenex.QDF.Core.Collections;
using Brivenex.QDF.LinqToHqlProvider.Provider;

namespace Brivenex.QDF.LinqToHqlProvider
{
    /// <summary>
    /// 可查询类型排序拓展
    /// </summary>
    public static class QueryableExtension
    {
        /// <summary>
        /// 级联fetch实体，只适用于关联映射，且在one端实体中使用
        /// </summary>
        /// <remarks>
        /// 如果使用session获取实体，则级联只有在使用linq查询时才会预先装载级联对象
        /// </remarks>
        /// <typeparam name="TSource">实体类型</typeparam>
        /// <typeparam name="TFetchKey">级联成员类型</typeparam>
        /// <param name="source"><see cref="IQueryable{TSource}"/></param>
        /// <param name="fetchKey">级联key</param>
        /// <returns></returns>
        public static IQueryable<TSource> Fetch<TSource, TFetchKey>(this IQueryable<TSource> source, Expression<Func<TSource, TFetchKey>> fetchKey)
        {
            // Both arguments are checked before any expression is built, so a null fails here
            // rather than inside the provider.
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (fetchKey == null)
            {
                throw new ArgumentNullException("fetchKey");
            }
            // GetCurrentMethod yields this method's generic definition, so MakeGenericMethod
            // closes it over the caller's TSource and TFetchKey. Quote keeps the key selector as
            // an expression tree instead of a compiled delegate.
            return source.Provider.CreateQuery<TSource>(
                Expression.Call(
                    null,
                    ((MethodInfo)MethodInfo.GetCurrentMethod()).MakeGenericMethod(new Type[] { typeof(TSource), typeof(TFetchKey) }),
                        new Expression[] { source.Expression, Expression.Quote(fetchKey) }
                )
            );
        }

        /// <summary>
        /// 级联fetch实体，只适用于关联映射，且在one端实体中使用
        /// </summary>
        /// <remarks>
        /// 如果使用session获取实体，则级联只有在使用linq查询时才会预先装载级联对象
        /// </remarks>
        /// <typeparam name="TSource">实体类型</typeparam>
        /// <param name="source"><see cref="IQueryable{TSource}"/></param>
        /// <param name="fetchKey">级联key</param>
        /// <returns></returns>
        public static IQueryable<TSource> Fetch<TSource>(this IQueryable<TSource> source, string fetchKey)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            // An empty key is rejected as well as null, and both throw ArgumentNullException.
            if (string.IsNullOrEmpty(fetchKey))
            {
                throw new ArgumentNullException("fetchKey");
            }
            // The member name travels as a constant, so any text passes here; it is resolved only
            // when the provider translates the call.
            return source.Provider.CreateQuery<TSource>(
                Expression.Call(
                    null,
                    ((MethodInfo)MethodInfo.GetCurrentMethod()).MakeGenericMethod(new Type[] { typeof(TSource) }),
                        new Expression[] { source.Expression, Expression.Constant(fetchKey) }
                )
            );
        }

        /// <summary>
        /// 获取数量。
        /// 该方法是执行而不是延迟加载。
        /// </summary>
        /// <typeparam name="TSource">查询的实体类型</typeparam>
        /// <typeparam name="TKey">结果选择器的主键or字段类型</typeparam>
        /// <param name="source">数据源</param>
        /// <param name="selector"><see cref="{TResult}"/>为<see cref="int"/></param>
        /// <returns><see cref="int"/></returns>
        public static int Count<TSource, TKey>(this IQueryable<TSource> source, Expression<Func<TSource, TKey>> selector)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (selector == null)
            {
                throw new ArgumentNullException("selector");
            }
            // Execute runs the query now; the call node is typed int because this method returns
            // int, whatever TKey is.
            return source.Provider.Execute<int>( //键入int
                Expression.Call(
                    null,
                        ((MethodInfo)MethodInfo.GetCurrentMethod()).MakeGenericMethod(new Type[] { typeof(TSource), typeof(TKey) }),
                        new Expression[] { source.Expression, Expression.Quote(selector) }
                )
            );

        }
        /// <summary>
        /// 获取数量。
        /// 该方法是执行而不是延迟加载。
        /// </summary>
        /// <typeparam name="TSource">查询的实体类型</typeparam>
        /// <typeparam name="TKey">结果选择器的主键or字段类型</typeparam>
        /// <param name="source">数据源</param>
        /// <param name="selector"><see cref="{TResult}"/>为<see cref="long"/></param>
        /// <returns><see cref="long"/></returns>
        public static long LongCount<TSource, TKey>(this IQueryable<TSource> source, Expression<Func<TSource, TKey>> selector)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (selector == null)
            {
                throw new ArgumentNullException("selector");
            }
            // Same shape as Count, but the call node and the result are typed long.
            return source.Provider.Execute<long>( //键入long
                Expression.Call(
                    null,
                        ((MethodInfo)MethodInfo.GetCurrentMethod()).MakeGenericMethod(new Type[] { typeof(TSource), typeof(TKey) }),
                        new Expression[] { source.Expression, Expression.Quote(selector) }
                )
            );
        }
        /// <summary>
        /// 求和。
        /// 该方法是执行而不是延迟加载。
        /// </summary>
        /// <typeparam name="TSource">查询的实体类型</typeparam>
        /// <typeparam name="TKey">结果选择器的主键or字段类型</typeparam>
        /// <param name="source">数据源</param>
        /// <param name="selector"><see cref="{TResult}"/>为<see cref="int"/></param>
        /// <returns><see cref="int"/></returns>
        public static int Sum<TSource, TKey>(this IQueryable<TSource> source, Expression<Func<TSource, TKey>> selector)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (selector == null)
            {
                throw new ArgumentNullException("selector");
            }
            // The sum is requested as int whatever TKey is, so a decimal or double member is still
            // asked for as an int result.
            return source.Provider.Execute<int>( //键入int
                Expression.Call(
                    null,
                        ((MethodInfo)MethodInfo.GetCurrentMethod()).MakeGenericMethod(new Type[] { typeof(TSource), typeof(TKey) }),
                        new Expression[] { source.Expression, Expression.Quote(selector) }
                )
            );
        }
        /// <summary>
        /// 求平均数。
        /// 该方法是执行而不是延迟加载。
        /// </summary>
        /// <typeparam name="TSource">查询的实体类型</typeparam>
        /// <typeparam name="TKey">结果选择器的主键or字段类型</typeparam>
        /// <param name="source">数据源</param>
        /// <param name="selector"><see cref="{TResult}"/>为<see cref="int"/></param>
        /// <returns><see cref="double"/></returns>
        public static double Average<TSource, TKey>(this IQueryable<TSource> source, Expression<Func<TSource, TKey>> selector)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (selector == null)
            {
                throw new ArgumentNullException("selector");
            }
            // This runs immediately, and the result is requested as double, so a mean keeps its
            // fraction.
            return source.Provider.Execute<double>(
                Expression.Call(
                    null,
                        ((MethodInfo)MethodInfo.GetCurrentMethod()).MakeGenericMethod(new Type[] { typeof(TSource), typeof(TKey) }),
                        new Expression[] { source.Expression, Expression.Quote(selector) }
                )
            );
        }

        /// <summary>
        /// 分组
        /// </summary>
        /// <typeparam name="TSource">数据源类型</typeparam>
        /// <typeparam name="TResult">返回结果类型</typeparam>
        /// <param name="source">数据源</param>
        /// <param name="selector">分组</param>
        /// <returns><see cref="IQueryable{T}"/></returns>
        /// <example>
        /// <code>
        /// QueryHqlContext ctx = new QueryHqlContext(session);
        /// var students = ctx.CreateQuery<ApplyForInvite>().QueryGroupBy(p => p.Student).Select(p => new
        ///            {
        ///                StudentValue = p.NumberValue,
        ///                StudentAwardsNumber = p.Count(),
        ///                TeacherAwardsNumber = p.Count(q => q.Teacher.Id == p.Teacher.Id)
        ///            }
        ///        )
        ///        .ToList();
        ///  ctx.Dispose();
        /// </code>
        /// </example>
        public static IQueryable<TSource> QueryGroupBy<TSource, TResult>(this IQueryable<TSource> source, Expression<Func<TSource, TResult>> selector)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (selector == null)
            {
                throw new ArgumentNullException("selector");
            }
            // The result keeps element type TSource, so the grouping exists only as a call node in
            // the tree. A following Select still sees TSource elements, as in the example above.
            return source.Provider.CreateQuery<TSource>(
                Expression.Call(
                    null,
                    ((MethodInfo)MethodInfo.GetCurrentMethod()).MakeGenericMethod(new Type[] { typeof(TSource), typeof(TResult) }),
                        new Expression[] { source.Expression, Expression.Quote(selector) })
            );
        }

        /// <summary>
        /// 按页输出
        /// </summary>
        /// <typeparam name="TSource">类型</typeparam>
        /// <param name="source">结果集</param>
        /// <param name="pageIndex">页索引</param>
        /// <param name="pageLimit">每页显示数量</param>
        /// <returns><see cref="IPagers{T}"/></returns>
        public static IPagers<TSource> ToPagers<TSource>(this IQueryable<TSource> source, int pageIndex, int pageLimit)
        {
            if (source == null) {
                throw new ArgumentNullException("source");
            }
            // The provider must be an HqlProvider because Take and Total are read from it after
            // the query runs.
            var _provider = source.Provider as HqlProvider;
            if (_provider == null) {
                throw new System.InvalidCastException("source的provider无法转换成HqlProvider查询提供程序……");
            }
            // pageIndex is 1-based: page 3 at 20 per page gives Skip(40).Take(20). ToList runs the
            // query, and when the translation yields a positive Skip or Take, Execute adds the
            // count query and the reader stores Total. That is why Total is read only after the
            // list exists.
            var list = source.Skip((pageIndex - 1) * pageLimit).Take(pageLimit).ToList();
            // The page size passed on is the provider's Take from that translation, not pageLimit
            // itself.
            var result = new Pagers<TSource>(list, pageIndex, _provider.Take, _provider.Total);
            return result;
        }

        
        /// <summary>
        /// 按页输出
        /// </summary>
        /// <typeparam name="TSource">类型</typeparam>
        /// <param name="source">结果集</param>
        /// <param name="pageIndex">页索引</param>
        /// <param name="pageLimit">分页数量</param>
        /// <param name="total">总数量</param>
        /// <returns></returns>
        public static IPagers<TSource> ToPagers<TSource>(this IEnumerable<TSource> source, int pageIndex, int pageLimit, int total)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            // Total pages round up: 45 rows at 20 per page give ceil(2.25) = 3.
            int totalPage = (int)Math.Ceiling(total / (double)pageLimit);
            // A page past the end is pulled back to the last one: pageIndex 5 with 3 pages becomes
            // 3, which yields rows 41 to 45.
            if (totalPage < pageIndex)
            {
                // With total 0 there are 0 pages, so pageIndex becomes 0 and the skip count
                // becomes -20. Enumerable.Skip treats a negative count as 0, so the first
                // pageLimit items of source are taken.
                pageIndex = totalPage;
            }
            // source is paged in memory and should hold every row; total is taken as given and is
            // not checked against the length of source.
            var list = source.Skip((pageIndex - 1) * pageLimit).Take(pageLimit).ToList();
            // Unlike the IQueryable overload, pageLimit itself is passed as the page size.
            var result = new Pagers<TSource>(list, pageIndex, pageLimit, total);
            return result;
        }

        /// <summary>
        /// 排序。
        /// 该方法是执行而不是延迟加载。
        /// </summary>
        /// <typeparam name="TSource">数据实体类型</typeparam>
        /// <param name="source"><see cref="IQueryable{TSource}"/>数据源</param>
        /// <param name="orderKey">排序键</param>
        /// <returns><see cref="IQueryable{TSource}"/></returns>
        public static IQueryable<TSource> OrderBy<TSource>(this IQueryable<TSource> source, string orderKey)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            // Null or empty keys are rejected before the call node is built.
            if (string.IsNullOrEmpty(orderKey))
            {
                throw new ArgumentNullException("orderKey");
            }

            // CreateQuery only adds an ordering call node carrying the key as a constant. Nothing
            // runs here; the query runs when the result is enumerated, and the provider resolves
            // the key text then.
            return source.Provider.CreateQuery<TSource>(
                Expression.Call(null,
                    ((MethodInfo)MethodInfo.GetCurrentMethod()).MakeGenericMethod(typeof(TSource)),
                    new Expression[] {
                          source.Expression,
                          Expression.Constant(orderKey)
                      }
                )
            );
        }

        /// <summary>
        /// 排序。
        /// 该方法是执行而不是延迟加载。
        /// </summary>
        /// <typeparam name="TSource">数据实体类型</typeparam>
        /// <param name="source"><see cref="IQueryable{TSource}"/>数据源</param>
        /// <param name="orderKey">排序键</param>
        /// <returns><see cref="IQueryable{TSource}"/></returns>
        public static IQueryable<TSource> OrderByDescending<TSource>(this IQueryable<TSource> source, string orderKey)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (string.IsNullOrEmpty(orderKey))
            {
                throw new ArgumentNullException("orderKey");
            }

            // Builds the same node shape as OrderBy(string); the two differ only in the method the
            // node names.
            return source.Provider.CreateQuery<TSource>(

                Expression.Call(null,
                    ((MethodInfo)MethodInfo.GetCurrentMethod()).MakeGenericMethod(typeof(TSource)),
                    new Expression[] {
                          source.Expression,
                          Expression.Constant(orderKey)
                      }
                )
            );
        }

        /// <summary>
        /// 随机排序
        /// </summary>
        /// <typeparam name="TSource">数据实体类型</typeparam>
        /// <param name="source">数据源</param>
        /// <returns><see cref="IQueryable{TSource}"/></returns>
        public static IQueryable<TSource> OrderByRandomDescending<TSource>(this IQueryable<TSource> source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            // The node carries the source alone, since random ordering takes no key. It differs
            // from OrderByRandom only in the method it names.
            return source.Provider.CreateQuery<TSource>(
                Expression.Call(null,
                    ((MethodInfo)MethodInfo.GetCurrentMethod()).MakeGenericMethod(typeof(TSource)),
                    new Expression[] { source.Expression }
                )
            );
        }

        /// <summary>
        /// 随机排序
        /// </summary>
        /// <typeparam name="TSource">数据实体类型</typeparam>
        /// <param name="source">数据源</param>
        /// <returns><see cref="IQueryable{TSource}"/></returns>
        public static IQueryable<TSource> OrderByRandom<TSource>(this IQueryable<TSource> source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            // Deferred like the other ordering operators; enumerating the result runs it.
            return source.Provider.CreateQuery<TSource>(
                Expression.Call(null,
                    ((MethodInfo)MethodInfo.GetCurrentMethod()).MakeGenericMethod(typeof(TSource)),
                    new Expression[] { source.Expression }
                )
            );
        }

    }
}
