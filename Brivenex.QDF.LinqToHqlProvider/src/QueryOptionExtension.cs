using System;
using System.Collections.Generic;
using System.Linq;

namespace Brivenex.QDF.LinqToHqlProvider
{
    /// <summary>
    /// 查询条件拓展扩展
    /// </summary>
    public static class QueryOptionExtension
    {
        /// <summary>
        /// 包含
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool In<TSource>(this object source, IEnumerable<TSource> selector)
        {
            // This and the methods below are markers for use inside a query expression. The
            // translator reads the call, and the body never runs there. Called directly in memory,
            // each one always returns false.
            return false;
        }

        /// <summary>
        /// 包含
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool In<TSource>(this object source, IQueryable<TSource> selector)
        {
            // This overload takes a query, so the set can be a subquery rather than a fixed list.
            return false;
        }

        /// <summary>
        /// 不包含
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool NotIn<TSource>(this object source, IEnumerable<TSource> selector)
        {
            // This is the negated form of In and has the same marker rule: it always returns false
            // outside translation.
            return false;
        }

        /// <summary>
        /// 不包含
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool NotIn<TSource>(this object source, IQueryable<TSource> selector)
        {
            return false;
        }

        /// <summary>
        /// 小于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source"><see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool LessThan<TSource>(this string source, IEnumerable<TSource> selector)
        {
            // The comparison markers are overloaded per receiver type, nullable forms included, so
            // a member of that type binds directly in the lambda.
            return false;
        }
        /// <summary>
        /// 小于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source"></param>
        /// <param name="selector">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <returns></returns>
        public static bool LessThan<TSource>(this long source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 小于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool LessThan<TSource>(this int source, IEnumerable<TSource> selector)
        {
            return false;
        }

        /// <summary>
        /// 小于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool LessThan<TSource>(this short source, IEnumerable<TSource> selector)
        {
            return false;
        }

        /// <summary>
        /// 小于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool LessThan<TSource>(this long? source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 小于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool LessThan<TSource>(this int? source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 小于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool LessThan<TSource>(this short? source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 小于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool LessThan<TSource>(this ushort? source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 小于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool LessThan<TSource>(this uint? source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 小于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool LessThan<TSource>(this ulong? source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 小于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool LessThan<TSource>(this DateTime? source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 小于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool LessThan<TSource>(this DateTime source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 小于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool LessThan<TSource>(this char? source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 小于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool LessThan<TSource>(this char source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 小于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool LessThan<TSource>(this float? source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 小于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool LessThan<TSource>(this float source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 小于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool LessThan<TSource>(this double? source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 小于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool LessThan<TSource>(this double source, IEnumerable<TSource> selector)
        {
            return false;
        }

        /// <summary>
        /// 小于等于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source"><see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool LessThanOrEqual<TSource>(this string source, IEnumerable<TSource> selector)
        {
            // These follow the same marker rule as LessThan, with an inclusive comparison.
            return false;
        }
        /// <summary>
        /// 小于等于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source"></param>
        /// <param name="selector">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <returns></returns>
        public static bool LessThanOrEqual<TSource>(this long source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 小于等于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool LessThanOrEqual<TSource>(this int source, IEnumerable<TSource> selector)
        {
            return false;
        }

        /// <summary>
        /// 小于等于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool LessThanOrEqual<TSource>(this short source, IEnumerable<TSource> selector)
        {
            return false;
        }

        /// <summary>
        /// 小于等于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool LessThanOrEqual<TSource>(this long? source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 小于等于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool LessThanOrEqual<TSource>(this int? source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 小于等于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool LessThanOrEqual<TSource>(this short? source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 小于等于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool LessThanOrEqual<TSource>(this ushort? source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 小于等于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool LessThanOrEqual<TSource>(this uint? source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 小于等于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool LessThanOrEqual<TSource>(this ulong? source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 小于等于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool LessThanOrEqual<TSource>(this DateTime? source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 小于等于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool LessThanOrEqual<TSource>(this DateTime source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 小于等于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool LessThanOrEqual<TSource>(this char? source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 小于等于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool LessThanOrEqual<TSource>(this char source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 小于等于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool LessThanOrEqual<TSource>(this float? source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 小于等于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool LessThanOrEqual<TSource>(this float source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 小于等于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool LessThanOrEqual<TSource>(this double? source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 小于等于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool LessThanOrEqual<TSource>(this double source, IEnumerable<TSource> selector)
        {
            return false;
        }

        /// <summary>
        /// 大于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source"><see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool GreaterThan<TSource>(this string source, IEnumerable<TSource> selector)
        {
            // These follow the same marker rule, with a strict greater-than comparison.
            return false;
        }
        /// <summary>
        /// 大于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source"></param>
        /// <param name="selector">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <returns></returns>
        public static bool GreaterThan<TSource>(this long source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 大于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool GreaterThan<TSource>(this int source, IEnumerable<TSource> selector)
        {
            return false;
        }

        /// <summary>
        /// 大于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool GreaterThan<TSource>(this short source, IEnumerable<TSource> selector)
        {
            return false;
        }

        /// <summary>
        /// 大于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool GreaterThan<TSource>(this long? source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 大于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool GreaterThan<TSource>(this int? source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 大于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool GreaterThan<TSource>(this short? source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 大于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool GreaterThan<TSource>(this ushort? source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 大于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool GreaterThan<TSource>(this uint? source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 大于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool GreaterThan<TSource>(this ulong? source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 大于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool GreaterThan<TSource>(this DateTime? source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 大于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool GreaterThan<TSource>(this DateTime source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 大于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool GreaterThan<TSource>(this char? source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 大于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool GreaterThan<TSource>(this char source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 大于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool GreaterThan<TSource>(this float? source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 大于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool GreaterThan<TSource>(this float source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 大于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool GreaterThan<TSource>(this double? source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 大于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool GreaterThan<TSource>(this double source, IEnumerable<TSource> selector)
        {
            return false;
        }

        /// <summary>
        /// 大于等于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source"><see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool GreaterThanOrEqual<TSource>(this string source, IEnumerable<TSource> selector)
        {
            // These follow the same marker rule, with an inclusive greater-than comparison.
            return false;
        }
        /// <summary>
        /// 大于等于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source"></param>
        /// <param name="selector">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <returns></returns>
        public static bool GreaterThanOrEqual<TSource>(this long source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 大于等于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool GreaterThanOrEqual<TSource>(this int source, IEnumerable<TSource> selector)
        {
            return false;
        }

        /// <summary>
        /// 大于等于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool GreaterThanOrEqual<TSource>(this short source, IEnumerable<TSource> selector)
        {
            return false;
        }

        /// <summary>
        /// 大于等于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool GreaterThanOrEqual<TSource>(this long? source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 大于等于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool GreaterThanOrEqual<TSource>(this int? source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 大于等于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool GreaterThanOrEqual<TSource>(this short? source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 大于等于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool GreaterThanOrEqual<TSource>(this ushort? source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 大于等于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool GreaterThanOrEqual<TSource>(this uint? source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 大于等于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool GreaterThanOrEqual<TSource>(this ulong? source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 大于等于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool GreaterThanOrEqual<TSource>(this DateTime? source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 大于等于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool GreaterThanOrEqual<TSource>(this DateTime source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 大于等于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool GreaterThanOrEqual<TSource>(this char? source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 大于等于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool GreaterThanOrEqual<TSource>(this char source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 大于等于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool GreaterThanOrEqual<TSource>(this float? source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 大于等于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool GreaterThanOrEqual<TSource>(this float source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 大于等于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool GreaterThanOrEqual<TSource>(this double? source, IEnumerable<TSource> selector)
        {
            return false;
        }
        /// <summary>
        /// 大于等于
        /// </summary>
        /// <typeparam name="TSource">查询实体类型</typeparam>
        /// <param name="source">或<see cref="string"/>类型，<see cref="DateTime"/>类型等实现IComparable的类型</param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool GreaterThanOrEqual<TSource>(this double source, IEnumerable<TSource> selector)
        {
            return false;
        }
    }
}
