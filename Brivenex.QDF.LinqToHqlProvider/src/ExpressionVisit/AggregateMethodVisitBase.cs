/*
 * Turns a LINQ aggregate call into an HQL aggregate prefix at the front of the query text held in
 * HqlContext, and reads its single value back. Each subclass supplies only MethodName.
 * CreateQueryFragment renames that name to the HQL function and inserts "Function(target) " at
 * position 0. The target is the alias, a selected member, or the alias again after a predicate has
 * been appended as an extra condition. DbAggregateResultReader runs the query for one unique value
 * and converts it to the call's return type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace Brivenex.QDF.LinqToHqlProvider.ExpressionVisit
{

    /// <summary>
    /// 聚合函数基类
    /// </summary>
    internal abstract class AggregateMethodVisitBase : QueryVisitBase, IQueryMethodCallVisit
    {
        /// <summary>
        /// Slot 0 is the aggregated target and slot 1 the function name, so Sum over alias "p"
        /// gives "Sum(p) ".
        /// </summary>
        private const string countTmp = "{1}({0}) ";
        private const string AND = " AND ";


        private class DbAggregateResultReader : IResultReader
        {
            public object Read(NHibernate.IQuery query, NHibernate.IMultiQuery multiQuery, IQueryProvider queryProvider, Type returnType)
            {
                if (query == null)
                {
                    throw new ArgumentNullException("query");
                }
                // A nullable return type converts to its underlying type; over no rows (a null
                // result) it stays null, as LINQ gives Max of a nullable member.
                var value = query.UniqueResult();
                if (value == null && Nullable.GetUnderlyingType(returnType) != null)
                {
                    return null;
                }
                // The value is converted to the return type, or to its underlying type when that
                // is nullable; for example, an Int64 result read as int comes back as an Int32.
                return Convert.ChangeType(value, Nullable.GetUnderlyingType(returnType) ?? returnType);
            }
        }

        public abstract string MethodName
        {
            get;
        }

        private const string AVERAGE = "Average";
        private const string AVG = "Avg";
        private const string LONGCOUNT = "LongCount";
        private const string COUNT = "Count";
        public AggregateMethodVisitBase(string ailasName, StringBuilder hqlContext, Dictionary<string, object> parameters)
            : base(hqlContext, parameters, ailasName)
        {

        }

        public Type DeclaringType
        {
            get
            {
                return typeof(System.Linq.Queryable);
            }
        }

        public IResultReader ResultReader
        {
            get
            {
                // A new reader is returned on every access; it holds no state.
                return new DbAggregateResultReader();
            }
        }

        public NHibernate.Transform.IResultTransformer ResultTransformer
        {
            get
            {
                return null;
            }
        }

        public void CreateQueryFragment(MethodInfo methodInfo, Stack<Expression> quotes)
        {
            // Maps LINQ names to HQL functions: "Average" becomes "Avg" and "LongCount" becomes
            // "Count", while other names pass unchanged.
            string tmpMethodName = MethodName.Replace(AVERAGE, AVG).Replace(LONGCOUNT, COUNT);

            //hql中count方法不需要参数
            if (quotes == null || quotes.Count == 0)
            {
                this.HqlContext.Insert(0, string.Format(countTmp, this._ailasName, tmpMethodName));
                return;
            }
            LambdaExpression lambda;
            Expression body;
            MemberExpression mbody;
            // Each entry inserts at index 0, so with several entries the last one visited ends up
            // first.
            foreach (var item in quotes)
            {
                lambda = (LambdaExpression)QueryVisitBase.StripQuotes(item);
                if (lambda != null)
                {
                    body = lambda.Body;
                    mbody = body as MemberExpression;
                    if (mbody != null)
                    {
                        // A member selector such as x => x.Price aggregates that member, as
                        // formatted by MemberNameFormat, instead of the alias.
                        this.HqlContext.Insert(0, string.Format(countTmp, MemberNameFormat(mbody.ToString()), tmpMethodName));
                    }
                    else
                    {
                        // Any other body is treated as a predicate: it is joined to the existing
                        // text with " AND " and visited into HqlContext, while the aggregate
                        // itself runs over the alias.
                        this.HqlContext.Append(AND);
                        base.Visit(body);
                        this.HqlContext.Insert(0, string.Format(countTmp, this._ailasName, tmpMethodName));
                    }
                }
            };
        }



    }

}
