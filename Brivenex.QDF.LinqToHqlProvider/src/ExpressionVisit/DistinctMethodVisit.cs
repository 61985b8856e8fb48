/*
 * Prefixes the HQL text with DISTINCT. With selector lambdas, their bodies are written
 * comma-separated after the keyword. Without them, the alias is written only when
 * Utils.IsFromStart holds for the current text; otherwise the bare "DISTINCT " applies to whatever
 * columns the text already lists.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Linq;
using System.Text;
using NHibernate.Transform;
using NHibernate;
using System;
namespace Brivenex.QDF.LinqToHqlProvider.ExpressionVisit
{

    /// <summary>
    /// "Distinct"函数解析器
    /// </summary>
    internal sealed class DistinctMethodVisit : QueryVisitBase, IQueryMethodCallVisit
    {
        public DistinctMethodVisit(string ailasName, StringBuilder hqlContext, Dictionary<string, object> parameters)
            : base(hqlContext, parameters, ailasName)
        {

        }

        #region IDistinctMethodVisit 成员

        public IResultReader ResultReader
        {
            // No reader or transformer is supplied, so results are read the way the surrounding
            // query reads them.
            get { return null; }
        }

        public IResultTransformer ResultTransformer
        {
            get { return null; }
        }

        public void CreateQueryFragment(System.Reflection.MethodInfo methodInfo, Stack<Expression> quotes)
        {

            // Collects the column list that goes between DISTINCT and the existing text.
            StringBuilder cmd = new StringBuilder(10);
            if (quotes != null)
            {
                int i = 0;
                foreach (var quote in quotes)
                {
                    if (i > 0)
                    {
                        cmd.Append(",");
                    }
                    // Each entry must be a Quote node around a lambda, and the body's expression
                    // text is used as is, so bodies x.Name and x.Age give "DISTINCT x.Name,x.Age
                    // ".
                    cmd.Append(((LambdaExpression)((UnaryExpression)quote).Operand).Body);
                    i++;
                }
            }
            else if (Utils.IsFromStart(HqlContext.ToString())) // a Select already wrote the columns
            {
                cmd.Append(this._ailasName);
            }
            HqlContext.Insert(0, string.Format("DISTINCT {0} ", cmd));
        }

        #endregion

        #region IMethodVisit 成员

        public string MethodName
        {
            get { return "Distinct"; }
        }

        public Type DeclaringType
        {
            get { return typeof(System.Linq.Queryable); }
        }

        #endregion
    }
}
