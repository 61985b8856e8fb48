/*
 * Supplies QueryOptionVisit with the method names Equals, GreaterThan and GreaterThanOrEqual,
 * which the base maps to "=", ">" and ">=". EqMethodVisit also reports object as its declaring
 * type in place of QueryOptionExtension.
 */
using System;
using System.Linq.Expressions;

namespace Brivenex.QDF.LinqToHqlProvider.ExpressionVisit
{
    /// <summary>
    /// “Equals”方法解析器
    /// </summary>
    public class EqMethodVisit : QueryOptionVisit
    {
        public override string MethodName
        {
            get { return "Equals"; }
        }

        public override Type DeclaringType
        {
            get { return typeof(object); }
        }

    }

    /// <summary>
    /// “GreaterThan”方法解析器
    /// </summary>
    public class GreaterThanMethodVisit : QueryOptionVisit
    {

        public override string MethodName
        {
            get { return "GreaterThan"; }
        }
    }

    /// <summary>
    /// “GreaterThanOrEqual”方法解析器
    /// </summary>
    internal class GreaterThanOrEqualMethodVisit : QueryOptionVisit
    {

        public override string MethodName
        {
            get
            {
                return "GreaterThanOrEqual";
            }
        }
    }

}
