/*
 * Supplies the method name "NotIn" to the QueryOptionVisit base and adds nothing else.
 */
using System.Linq.Expressions;

namespace Brivenex.QDF.LinqToHqlProvider.ExpressionVisit
{
    /// <summary>
    /// 表示NOT IN 查询操作符的类
    /// </summary>
    internal class NotInMethodVisit : QueryOptionVisit
    {
        public override string MethodName { get { return "NotIn"; } }
        public NotInMethodVisit() { }
    }

}
