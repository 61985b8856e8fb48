/*
 * Gives the QueryOptionVisit base the method name "LessThanOrEqual"; the class adds only a
 * parameterless constructor beside it.
 */
using System.Linq.Expressions;

namespace Brivenex.QDF.LinqToHqlProvider.ExpressionVisit
{
    /// <summary>
    /// 表示 小于或者等于 运算符二元运算的类
    /// </summary>
    public class LessThanOrEqualMethodVisit : QueryOptionVisit
    {
        public override string MethodName
        {
            get { return "LessThanOrEqual"; }
        }
        public LessThanOrEqualMethodVisit() { }
    }
}
