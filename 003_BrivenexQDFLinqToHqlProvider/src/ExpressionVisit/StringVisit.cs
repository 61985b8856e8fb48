using System.Linq.Expressions;
using System;

namespace Brivenex.QDF.LinqToHqlProvider.ExpressionVisit
{
    /// <summary>
    /// 执行Contains的解析器
    /// </summary>
    internal class StringContainsVisit : LikeOptionVisit
    {
        public override string MethodName
        {
            get { return "Contains"; }
        }

        public override Type DeclaringType
        {
            get { return typeof(string); }
        }
    }

    /// <summary>
    /// 执行StartsWith的解析器
    /// </summary>
    internal class StringStartsWithVisit : LikeOptionVisit
    {
        public override string MethodName
        {
            get { return "StartsWith"; }
        }

        public override Type DeclaringType
        {
            get { return typeof(string); }
        }
    }

    /// <summary>
    /// 执行EndsWith的解析器
    /// </summary>
    internal class StringEndsWithVisit : LikeOptionVisit
    {
        public override string MethodName
        {
            get { return "EndsWith"; }
        }

        public override Type DeclaringType
        {
            get { return typeof(string); }
        }
    }
}
