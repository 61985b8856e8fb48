/*
 * Runs a grouped query by listing its rows and grouping them in memory with Enumerable.ToLookup,
 * using lambdas gathered in GroupByInfos. Read picks the helper named by ResultHandlerName, closes
 * it over GenericTypes, and calls it through DynamicMethodExecutor with the query. KeyGroupHelper
 * groups whole rows, KeyAndElementGroupHelper groups projected elements, and ResultGroupHelper
 * builds on the latter to apply the result selector to each group. GroupByInfos carries the
 * selectors, optional comparer, helper name and generic arguments from GroupByMethodVisit to this
 * reader.
 */
using NHibernate;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Brivenex.QDF.Core.DynamicExecutors;

namespace Brivenex.QDF.LinqToHqlProvider.ExpressionVisit
{
    internal class GroupByResult : IResultReader
    {
        private GroupByInfos _groupByInfo;
        public GroupByResult(GroupByInfos groupByInfos)
        {
            _groupByInfo = groupByInfos;
        }

        /// <summary>
        /// This is an iterator, so the query runs and the lookup is built on the first MoveNext,
        /// not when Read returns.
        /// </summary>
        public IEnumerable<TResult> ResultGroupHelper<TSource, TKey, TElement, TResult>(IQuery query)
        {
            var lookUp = KeyAndElementGroupHelper<TSource,TKey,TElement>(query);
            // The stored lambda is rebuilt as a typed delegate; its parameter and return types
            // must match the generic arguments or Expression.Lambda throws.
            Func<TKey, IEnumerable<TElement>, TResult> resultFunc = Expression.Lambda<Func<TKey, IEnumerable<TElement>, TResult>>(_groupByInfo.ResultLambda.Body, _groupByInfo.ResultLambda.Parameters).Compile();
            foreach (var val in lookUp)
            {
                // Each IGrouping is passed as the element sequence, so a result selector (k, g) =>
                // g.Count() sees the group's elements.
                yield return resultFunc(val.Key, val);
            }
        }

        public ILookup<TKey, TElement> KeyAndElementGroupHelper<TSource, TKey, TElement>(IQuery query)
        {
            IList<TSource> list = query.List<TSource>();
            Func<TSource, TKey> keyFunc = Expression.Lambda<Func<TSource, TKey>>(_groupByInfo.KeyLambda.Body, _groupByInfo.KeyLambda.Parameters).Compile();
            if (keyFunc == null)
            {
                throw new System.ArgumentNullException("keySelector");
            }
            // Both handlers that reach this method arrive with ElementLambda set by
            // GroupByMethodVisit, either from the call or as the identity lambda.
            Func<TSource, TElement> elementSelector = null;
            if (_groupByInfo.ElementLambda != null)
            {
                elementSelector = Expression.Lambda<Func<TSource, TElement>>(_groupByInfo.ElementLambda.Body, _groupByInfo.ElementLambda.Parameters).Compile();
            }
            IEqualityComparer<TKey> comparer = null;
            if (_groupByInfo.EqualityImpl != null)
            {
                // A comparer for a different key type fails the cast and leaves comparer null, so
                // default key equality is used.
                comparer = _groupByInfo.EqualityImpl as IEqualityComparer<TKey>;
            }
            if (comparer == null)
            {
                return list.ToLookup(keyFunc, elementSelector);
            }
            return list.ToLookup(keyFunc, elementSelector, comparer);
        }

        public ILookup<TKey, TElement> KeyGroupHelper<TElement, TKey>(IQuery query)
        {
            // Rows are listed as the element type itself, since without an element selector each
            // group holds whole rows.
            IList<TElement> list = query.List<TElement>();
            Func<TElement, TKey> keyFunc = null;
            keyFunc = Expression.Lambda<Func<TElement, TKey>>(_groupByInfo.KeyLambda.Body, _groupByInfo.KeyLambda.Parameters).Compile();
            if (keyFunc == null)
            {
                throw new System.ArgumentNullException("keySelector");
            }
            IEqualityComparer<TKey> comparer = null;
            if (_groupByInfo.EqualityImpl != null)
            {
                comparer = _groupByInfo.EqualityImpl as IEqualityComparer<TKey>;
            }
            if (comparer == null)
            {
                return list.ToLookup<TElement, TKey>(keyFunc);
            }
            return list.ToLookup<TElement, TKey>(keyFunc, comparer);
        }

        public object Read(IQuery query, NHibernate.IMultiQuery multiQuery, IQueryProvider queryProvider, Type returnType)
        {
            // The name is looked up as a public instance method of this class, so "KeyGroupHelper"
            // with [Order, int] calls KeyGroupHelper<Order,int>. The number of types must equal
            // the helper's type parameters or MakeGenericMethod throws.
            var methodinfo = this.GetType().GetMethod(_groupByInfo.ResultHandlerName).MakeGenericMethod(_groupByInfo.GenericTypes.ToArray());
            DynamicMethodExecutor dmp = new DynamicMethodExecutor(this, methodinfo);
            // Both an ILookup and the ResultGroupHelper iterator satisfy this cast.
            return (System.Collections.IEnumerable)dmp.Execute(query);

        }
    }

    internal class GroupByInfos
    {
        /// <summary>
        /// Suffix appended to every handler name assigned through ResultHandlerName.
        /// </summary>
        private const string GROUPHELPER = "GroupHelper";
        private string _resultHandlerName;
        public LambdaExpression KeyLambda
        {
            get;
            internal set;
        }

        public LambdaExpression ElementLambda
        {
            get;
            internal set;
        }

        public LambdaExpression ResultLambda
        {
            get;
            internal set;
        }

        public object EqualityImpl
        {
            get;
            internal set;
        }

        public string ResultHandlerName
        {
            get
            {
                return this._resultHandlerName;
            }
            internal set
            {
                // Setting "Key" stores "KeyGroupHelper", the name of the method Read invokes.
                this._resultHandlerName = (value + GROUPHELPER);
            }
        }

        public IList<Type> GenericTypes
        {
            get;
            internal set;
        }

        public GroupByInfos(LambdaExpression keyLambda)
        {
            this.KeyLambda = keyLambda;
            // A List, so GroupByMethodVisit can cast it and add or insert; a capacity of four
            // covers the most type parameters any helper takes.
            this.GenericTypes = new List<Type>(4);
        }
    }
}
