/*
 * Exception for an expression that cannot be translated; its message embeds the expression's
 * ToString form.
 */
using System;
using System.Linq.Expressions;

namespace Brivenex.QDF.LinqToHqlProvider.Exceptions
{
    public class TranslateException : Exception
    {
        private const string EXPFORMAT="无法正确的解析：{0} 表达式";

        public TranslateException(Expression exp)
            : base(string.Format(EXPFORMAT, exp)) { }

    }
}
