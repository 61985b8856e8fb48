/*
 * Binds each LINQ aggregate name to the shared aggregate translation, and translates the Elements
 * extension into an HQL elements path. The six sealed visitors differ only in the MethodName they
 * return, which AggregateMethodVisitBase turns into the HQL function and the select prefix.
 * ElementsMethodVisit writes "{collection}.elements." into the caller's buffer and then visits the
 * lambda, so members of the lambda parameter land directly after that path.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Text;

namespace Brivenex.QDF.LinqToHqlProvider.ExpressionVisit
{
    /// <summary>
    /// "Count"函数解析器
    /// </summary>
    internal sealed class CountMethodVisit : AggregateMethodVisitBase
    {

        /// <summary>
        /// Used unchanged as the HQL function name.
        /// </summary>
        private const string METHODNAME = "Count";

        public CountMethodVisit(string aliasName, StringBuilder hqlContext, Dictionary<string, object> parameters)
            : base(aliasName, hqlContext, parameters)
        {

        }

        public override string MethodName
        {
            get
            {
                return METHODNAME;
            }
        }
    }

    /// <summary>
    /// "LongCount"函数解析器
    /// </summary>
    internal sealed class LongCountMethodVisit : AggregateMethodVisitBase
    {

        /// <summary>
        /// The base rewrites this to "Count" in HQL; the result reader still converts the value to
        /// the call's return type.
        /// </summary>
        private const string METHODNAME = "LongCount";

        public LongCountMethodVisit(string aliasName, StringBuilder hqlContext, Dictionary<string, object> parameters)
            : base(aliasName, hqlContext, parameters)
        {

        }

        public override string MethodName
        {
            get
            {
                return METHODNAME;
            }
        }
    }

    /// <summary>
    /// "Sum"函数解析器
    /// </summary>
    internal sealed class SumMethodVisit : AggregateMethodVisitBase
    {

        /// <summary>
        /// Used as is, giving "Sum(target) ".
        /// </summary>
        private const string METHODNAME = "Sum";

        public SumMethodVisit(string aliasName, StringBuilder hqlContext, Dictionary<string, object> parameters)
            : base(aliasName, hqlContext, parameters)
        {

        }

        public override string MethodName
        {
            get
            {
                return METHODNAME;
            }
        }
    }

    /// <summary>
    /// "Max"函数解析器
    /// </summary>
    internal sealed class MaxMethodVisit : AggregateMethodVisitBase
    {

        private const string METHODNAME = "Max";

        public MaxMethodVisit(string aliasName, StringBuilder hqlContext, Dictionary<string, object> parameters)
            : base(aliasName, hqlContext, parameters)
        {

        }

        public override string MethodName
        {
            get
            {
                return METHODNAME;
            }
        }
    }

    /// <summary>
    /// "Min"函数解析器
    /// </summary>
    internal sealed class MinMethodVisit : AggregateMethodVisitBase
    {

        private const string METHODNAME = "Min";

        public MinMethodVisit(string aliasName, StringBuilder hqlContext, Dictionary<string, object> parameters)
            : base(aliasName, hqlContext, parameters)
        {

        }

        public override string MethodName
        {
            get
            {
                return METHODNAME;
            }
        }
    }

    /// <summary>
    /// "Average"函数解析器
    /// </summary>
    internal sealed class AverageMethodVisit : AggregateMethodVisitBase
    {

        /// <summary>
        /// The base rewrites this to "Avg".
        /// </summary>
        private const string METHODNAME = "Average";

        public AverageMethodVisit(string aliasName, StringBuilder hqlContext, Dictionary<string, object> parameters)
            : base(aliasName, hqlContext, parameters)
        {

        }

        public override string MethodName
        {
            get
            {
                return METHODNAME;
            }
        }
    }
    

    /// <summary>
    /// 支持扩展方法解析器
    /// </summary>
    internal class ElementsMethodVisit : QueryVisitBase, IExtensionMethodCallVisit
    {
        /// <summary>
        /// A member taken directly from the lambda parameter is written by its bare name, since the
        /// text already ends with "elements."; for x =&gt; x.Name after "p.Tags.elements." this
        /// gives "p.Tags.elements.Name". Other members fall back to the base handling.
        /// </summary>
        protected override System.Linq.Expressions.Expression VisitMember(MemberExpression m)
        {
            if (m.Expression.NodeType == ExpressionType.Parameter)
            {
                this.HqlContext.Append(m.Member.Name);
            }
            else
            {
                base.VisitMember(m);
            }
            return m;
        }



        public Expression MethodHandler(string ailasName, MethodCallExpression call, System.Text.StringBuilder cmdText, Dictionary<string, object> parameter)
        {
            // The first argument is written by its expression text, so an argument printing as
            // "p.Tags" yields "p.Tags.elements.".
            cmdText.AppendFormat("{0}.elements.", call.Arguments[0]);
            // The buffer and parameter map are swapped in before visiting so the lambda writes
            // into the caller's text, not into a buffer of its own.
            this.HqlContext = cmdText;
            this.Parameters = parameter;
            // The second argument is expected to be a quoted lambda; the cast fails otherwise.
            LambdaExpression lambda = (LambdaExpression)QueryVisitBase.StripQuotes(call.Arguments[1]);
            base.Visit(lambda);
            return call;
        }


        public string MethodName
        {
            get { return "Elements"; }
        }


        public Type DeclaringType
        {
            // Matched on the QueryOptionExtension type rather than on Queryable.
            get { return typeof(QueryOptionExtension); }
        }
    }
}
