/*
 * Appends each Where condition to the shared command text as " AND " followed by the condition. It
 * relies on the "WHERE 1=1 " header from QueryTranslate so that the first AND is valid.
 * QueryTranslate runs this visitor before all others, and the stack yields the conditions in call
 * order.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Collections.Generic;
using System.Collections;
namespace Brivenex.QDF.LinqToHqlProvider.ExpressionVisit
{
    /// <summary>
    /// 表示处理Where条件的类
    /// </summary>
    internal sealed class WhereMethodVisit : QueryVisitBase, IQueryMethodCallVisit
    {
        private const string AND = " AND ";
        private const string METHODNAme = "Where";
        public WhereMethodVisit(StringBuilder hqlContext, Dictionary<string, object> parameters, string aliasName)
            : base(hqlContext, parameters, aliasName)
        {
        }


        public string MethodName
        {
            get { return METHODNAme; }
        }

        public Type DeclaringType
        {
            get { return typeof(Queryable); }
        }
        /// <summary> 对应结果集的构造器 </summary>
        public NHibernate.Transform.IResultTransformer ResultTransformer { get { return null; } }
        public void CreateQueryFragment(MethodInfo methodInfo, Stack<Expression> quotes)
        {

            // Each predicate must be a quoted lambda or the cast throws. Where(u => u.Age >
            // 3).Where(u => flag) with flag false ends in " AND <age condition> AND 1=0".
            foreach (var q in quotes)
            {
                HqlContext.Append(AND);
                // _binaryStart is reset so that state left by the previous condition's visit does
                // not carry over.
                _binaryStart = false;
                var lambda = (LambdaExpression)StripQuotes(q);
                // A condition evaluated to a constant (a captured flag) keeps every row or none.
                var constant = lambda.Body as ConstantExpression;
                if (constant != null)
                {
                    HqlContext.Append((bool)constant.Value ? "1=1" : "1=0");
                    continue;
                }
                Visit(lambda);

            }
        }

        /// <summary> 对应方法的结果返回读取器 </summary>
        public IResultReader ResultReader { get { return null; } }


    }
}
