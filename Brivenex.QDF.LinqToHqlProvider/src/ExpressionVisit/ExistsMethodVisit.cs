using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Text.RegularExpressions;
using Brivenex.QDF.LinqToHqlProvider.Provider;

namespace Brivenex.QDF.LinqToHqlProvider.ExpressionVisit
{
    /// <summary>
    /// A subquery's Any(predicate) (or FirstOrDefault/SingleOrDefault(predicate) != null) as
    /// "exists (FROM ... WHERE ...)", its negation as "not exists (...)". The outer query's
    /// members in the predicate are written under the outer alias; the subquery's parameters are
    /// merged into this query's, renamed where a name is taken.
    /// </summary>
    internal class ExistsMethodVisit : IExtensionMethodCallVisit
    {
        private readonly string _methodName;
        private readonly bool _not;

        public ExistsMethodVisit(string methodName, bool not)
        {
            _methodName = methodName;
            _not = not;
        }

        public string MethodName
        {
            get { return _not ? "Not" + _methodName : _methodName; }
        }

        public Type DeclaringType
        {
            get { return typeof(Queryable); }
        }

        public Expression MethodHandler(string ailasName, MethodCallExpression call, StringBuilder hql, Dictionary<string, object> parameters)
        {
            // The source was evaluated to its query before translation.
            var source = (IQueryable)((ConstantExpression)call.Arguments[0]).Value;
            Expression query = source.Expression;
            if (call.Arguments.Count > 1)
            {
                var lambda = (LambdaExpression)((UnaryExpression)call.Arguments[1]).Operand;
                var body = new OuterParameterVisit(lambda, ailasName).Visit(lambda.Body);
                query = Expression.Call(typeof(Queryable), "Where", new[] { source.ElementType }, query, Expression.Quote(Expression.Lambda(body, lambda.Parameters)));
            }
            var provider = (HqlProvider)source.Provider;
            var text = new StringBuilder(provider.GetQueryText(query));
            var taken = new Dictionary<string, object>(parameters);
            foreach (var parm in provider.Parms)
            {
                taken[parm.Key] = null;
            }
            foreach (var parm in provider.Parms)
            {
                var name = parm.Key;
                if (parameters.ContainsKey(name))
                {
                    name = Utils.SameParameterNameHelper(name, taken);
                    taken[name] = null;
                    text = new StringBuilder(Regex.Replace(text.ToString(), ":" + parm.Key + @"\b", ":" + name));
                }
                parameters[name] = parm.Value;
            }
            hql.AppendFormat("{0}exists ({1})", _not ? "not " : "", text);
            return call;
        }

        /// <summary> Renames the parameters the predicate does not declare (the outer query's) to the outer alias. </summary>
        private class OuterParameterVisit : ExpressionVisitor
        {
            private readonly LambdaExpression _lambda;
            private readonly string _alias;

            internal OuterParameterVisit(LambdaExpression lambda, string alias)
            {
                _lambda = lambda;
                _alias = alias;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                return _lambda.Parameters.Contains(node) ? node : Expression.Parameter(node.Type, _alias);
            }
        }
    }
}
