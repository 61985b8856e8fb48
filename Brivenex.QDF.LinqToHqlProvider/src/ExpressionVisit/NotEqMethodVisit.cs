/*
 * Gives the QueryOptionVisit base the method name "NotEquals" and overrides the declaring type so
 * that it reports typeof(object).
 */
using System;
using System.Linq.Expressions;
namespace Brivenex.QDF.LinqToHqlProvider.ExpressionVisit
{
    /// <summary>
    /// 表示不等于查询操作符的类
    /// </summary>
    public class NotEqMethodVisit : QueryOptionVisit
    {
        public override string MethodName
        {
            get { return "NotEquals"; }
        }
        public override Type DeclaringType
        {
            get
            {
                return typeof(object);
            }
        }
        public NotEqMethodVisit() { }
    }
}
