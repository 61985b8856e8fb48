using System.Collections.Generic;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Brivenex.QDF.LinqToHqlProvider.Exceptions;

namespace Brivenex.QDF.LinqToHqlProvider
{
    internal static class Utils
    {
        private static readonly Regex _fromReg = new Regex(@"^\s*FROM\s", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// hql是否以FROM开头（尚无投影）
        /// </summary>
        internal static bool IsFromStart(string hql)
        {
            return hql != null && _fromReg.IsMatch(hql);
        }

        /// <summary>
        /// 参数名已被使用时依次加上1、2……，返回未使用的名称
        /// </summary>
        internal static string SameParameterNameHelper(string name, Dictionary<string, object> parms)
        {
            string newName = name;
            for (int i = 1; parms != null && parms.ContainsKey(newName); i++)
            {
                newName = name + i;
            }
            return newName;
        }

        /// <summary>
        /// 条件表达式（如 a == null ? null : a.B）背后的成员
        /// </summary>
        internal static Expression GetConditionalMemberName(ConditionalExpression c)
        {
            foreach (Expression e in new[] { c.IfTrue, c.IfFalse })
            {
                Expression m = e.NodeType == ExpressionType.Convert ? ((UnaryExpression)e).Operand : e;
                if (m is MemberExpression)
                {
                    return m;
                }
            }
            throw new TranslateException(c);
        }
    }
}
