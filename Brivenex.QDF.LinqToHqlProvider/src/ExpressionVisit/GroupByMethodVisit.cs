/*
 * Collects the parts of a GroupBy call into GroupByInfos instead of writing HQL; GroupByResult
 * later does the grouping in memory. The first lambda met becomes the key selector, a
 * two-parameter lambda becomes the result selector, and any later one-parameter lambda becomes the
 * element selector. A constant argument is kept as the equality comparer. Each choice also sets
 * which GroupByResult helper runs and the generic arguments it is closed over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Brivenex.QDF.Core.DynamicExecutors;

namespace Brivenex.QDF.LinqToHqlProvider.ExpressionVisit
{
    internal class GroupByMethodVisit : IQueryMethodCallVisit
    {
        private const string METHODNAME = "GroupBy";
        private const string KEY = "Key";
        private const string KEYANDELEMENT = "KeyAndElement";
        private const string RESULT = "Result";
        /// <summary>
        /// Null until the first lambda creates it; ResultReader hands this same instance to
        /// GroupByResult.
        /// </summary>
        public GroupByInfos _groupByInfos;

        #region IGroupByMethodVisit 成员

        public NHibernate.Transform.IResultTransformer ResultTransformer
        {
            get { return null; }
        }

        public void CreateQueryFragment(System.Reflection.MethodInfo methodInfo, Stack<Expression> quotes)
        {
            LambdaExpression exp;
            foreach (var item in quotes)
            {
                if (item is ConstantExpression)
                {
                    this._groupByInfos.EqualityImpl = ((ConstantExpression)item).Value;
                }
                else
                {
                    exp = ((UnaryExpression)item).Operand as LambdaExpression;
                    if (exp != null)
                    {
                        if (this._groupByInfos == null)
                        {
                            this._groupByInfos = new GroupByInfos(exp);
                            // The setter appends "GroupHelper", so this selects KeyGroupHelper.
                            this._groupByInfos.ResultHandlerName = KEY;
                            ((List<Type>)this._groupByInfos.GenericTypes).AddRange(methodInfo.GetGenericArguments());
                        }
                        else if (exp.Parameters.Count > 1)
                        {
                            this._groupByInfos.ResultLambda = exp;
                            this._groupByInfos.ResultHandlerName = RESULT;
                            if (this._groupByInfos.ElementLambda == null)
                            {
                                List<Type> types = (List<Type>)this._groupByInfos.GenericTypes;
                                // With no element selector yet, an identity lambda x => x over
                                // TSource stands in, and TSource is inserted at index 2. For
                                // GroupBy<Order,int,R> the list becomes [Order, int, Order, R],
                                // matching ResultGroupHelper<TSource,TKey,TElement,TResult>.
                                ParameterExpression element = Expression.Parameter(types[0], "x");
                                this._groupByInfos.ElementLambda = Expression.Lambda(element, element);
                                types.Insert(2, types[0]);
                            }
                        }
                        else
                        {
                            // An element selector is recorded, and the handler is set to the
                            // key-and-element helper.
                            this._groupByInfos.ElementLambda = exp;
                            // Selects KeyAndElementGroupHelper, whose three type parameters match
                            // GroupBy<TSource,TKey,TElement>.
                            this._groupByInfos.ResultHandlerName = KEYANDELEMENT;

                        }
                    }
                }
            }
        }

        public IResultReader ResultReader
        {
            // A new reader is created on each access, but all of them share the same collected
            // infos.
            get { return new GroupByResult(this._groupByInfos); }
        }

        #endregion

        #region IMethodVisit 成员

        public string MethodName
        {
            get { return METHODNAME; }
        }

        public Type DeclaringType
        {
            get { return typeof(System.Linq.Queryable); }
        }

        #endregion
    }
}
