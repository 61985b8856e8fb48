/*
 * Supplies the method name "In" to the QueryOptionVisit base and adds nothing else.
 */
using System.Linq.Expressions;

namespace Brivenex.QDF.LinqToHqlProvider.ExpressionVisit
{
    /// <summary>
    /// 表示 IN 查询操作符的类
    /// </summary>
    internal class InMethodVisit : QueryOptionVisit
    {
        public override string MethodName { get { return "In"; } }

        public InMethodVisit() { }
    }
}
