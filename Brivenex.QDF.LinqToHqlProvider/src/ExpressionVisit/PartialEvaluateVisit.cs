using System.Collections.Generic;
using System.Linq.Expressions;

namespace Brivenex.QDF.LinqToHqlProvider.ExpressionVisit
{
    /// <summary>
    /// Inside the quoted lambdas, evaluates every part that uses none of the query's parameters
    /// (captured values, calls such as long.Parse on them, a nested source query) to a constant,
    /// and drops a constant side of AND/OR. A part whose evaluation throws is left as it is (a member
    /// of a null object reads IS NULL), but a call's failure (long.Parse of a text that is no number)
    /// is the query's failure.
    /// </summary>
    internal class PartialEvaluateVisit : ExpressionVisitor
    {
        private int _quotes;

        public override Expression Visit(Expression node)
        {
            if (_quotes == 0 || node == null || node is ConstantExpression || node is LambdaExpression
                || node.NodeType == ExpressionType.Quote || new FreeParameterVisit(node).Found)
            {
                return base.Visit(node);
            }
            try
            {
                return Expression.Constant(Expression.Lambda<System.Func<object>>(Expression.Convert(node, typeof(object))).Compile()(), node.Type);
            }
            catch (System.Exception) when (!(node is MethodCallExpression))
            {
                return base.Visit(node);
            }
        }

        protected override Expression VisitUnary(UnaryExpression node)
        {
            if (node.NodeType != ExpressionType.Quote)
            {
                return base.VisitUnary(node);
            }
            _quotes++;
            var quote = base.VisitUnary(node);
            _quotes--;
            return quote;
        }

        protected override Expression VisitBinary(BinaryExpression node)
        {
            var b = base.VisitBinary(node);
            // list.IndexOf(x) != -1 (== -1) on a captured list reads as x.In(list) (x.NotIn(list)).
            var call = b is BinaryExpression ? ((BinaryExpression)b).Left as MethodCallExpression : null;
            var minusOne = b is BinaryExpression ? ((BinaryExpression)b).Right as ConstantExpression : null;
            if ((b.NodeType == ExpressionType.NotEqual || b.NodeType == ExpressionType.Equal) && call != null && call.Method.Name == "IndexOf"
                && call.Object is ConstantExpression && call.Arguments.Count == 1 && minusOne != null && Equals(minusOne.Value, -1))
            {
                var marker = System.Linq.Enumerable.First(typeof(QueryOptionExtension).GetMethods(), m => m.Name == (b.NodeType == ExpressionType.NotEqual ? "In" : "NotIn")
                    && m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>));
                return Expression.Call(marker.MakeGenericMethod(call.Arguments[0].Type), Expression.Convert(call.Arguments[0], typeof(object)), call.Object);
            }
            if (b.NodeType == ExpressionType.AndAlso || b.NodeType == ExpressionType.OrElse)
            {
                var binary = (BinaryExpression)b;
                foreach (var side in new[] { binary.Left, binary.Right })
                {
                    var c = side as ConstantExpression;
                    if (c != null && c.Value is bool)
                    {
                        // true OR y and false AND y are the constant; true AND y and false OR y are y.
                        return (bool)c.Value == (b.NodeType == ExpressionType.OrElse) ? c : (side == binary.Left ? binary.Right : binary.Left);
                    }
                }
            }
            return b;
        }

        /// <summary> Whether a parameter not declared inside the expression is used. </summary>
        private class FreeParameterVisit : ExpressionVisitor
        {
            private readonly HashSet<ParameterExpression> _declared = new HashSet<ParameterExpression>();
            internal bool Found;

            internal FreeParameterVisit(Expression node)
            {
                Visit(node);
            }

            protected override Expression VisitLambda<T>(Expression<T> node)
            {
                _declared.UnionWith(node.Parameters);
                return base.VisitLambda(node);
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                Found |= !_declared.Contains(node);
                return node;
            }
        }
    }
}
