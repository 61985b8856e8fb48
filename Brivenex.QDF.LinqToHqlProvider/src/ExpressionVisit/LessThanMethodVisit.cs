/*
 * Gives the QueryOptionVisit base the method name "LessThan"; the class adds only a parameterless
 * constructor.
 */
using System.Linq.Expressions;

namespace Brivenex.QDF.LinqToHqlProvider.ExpressionVisit
{
    /// <summary>
    /// 表示小于运算符二元运算的类
    /// </summary>
    public class LessThanMethodVisit : QueryOptionVisit
    {
        public override string MethodName
        {
            get { return "LessThan"; }
        }
        public LessThanMethodVisit() { }
    }

}
