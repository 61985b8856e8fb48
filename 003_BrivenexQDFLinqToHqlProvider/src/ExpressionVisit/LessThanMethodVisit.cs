using System.Linq.Expressions;
using Brivenex.QDF.LinqToHqlProvider.ORM;
using  Brivenex.QDF.LinqToHqlProvider.ORM.QueryCriteria;
using Brivenex.QDF.LinqToHqlProvider.Functions;
using Brivenex.QDF.LinqToHqlProvider.ORM.QueryInclude;

namespace Brivenex.QDF.LinqToHqlProvider.ExpressionVisit
{
    /// <summary>
    /// 表示小于运算符二元运算的类
    /// </summary>
    public class LessThanMethodVisit : QueryOptionVisit
    {
        /// <summary>
        /// The name must equal the operator method name for this visitor to be matched to the call.
        /// </summary>
        public override string MethodName
        {
            get { return "LessThan"; }
        }
        public LessThanMethodVisit() { }
    }

}
