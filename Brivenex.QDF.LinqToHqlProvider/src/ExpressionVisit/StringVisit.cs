/*
 * Maps string methods in a query to HQL. Contains, StartsWith and EndsWith reuse LikeOptionVisit
 * and only supply the method name and string as the declaring type. The IsNullOrEmpty handler
 * writes its whole condition itself into the caller's builder and parameter dictionary. It
 * resolves the member path, binds an empty string parameter and appends a parenthesised
 * null-or-empty test.
 */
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

    /// <summary>
    /// 执行string.IsNullOrEmpty的解析器: the member is null or ''; its "Not" form neither.
    /// </summary>
    internal class StringIsNullOrEmptyVisit : QueryVisitBase, IExtensionMethodCallVisit
    {
        private readonly bool _not;

        /// <summary>
        /// One class serves both forms; passing true selects the negated "NotIsNullOrEmpty" test.
        /// </summary>
        public StringIsNullOrEmptyVisit(bool not)
        {
            _not = not;
        }

        public string MethodName
        {
            get { return _not ? "NotIsNullOrEmpty" : "IsNullOrEmpty"; }
        }

        public Type DeclaringType
        {
            get { return typeof(string); }
        }

        public Expression MethodHandler(string ailasName, MethodCallExpression call, System.Text.StringBuilder cmdText, System.Collections.Generic.Dictionary<string, object> parameter)
        {
            // The caller's builder and dictionary are adopted first, because MemberAccessHelper
            // and the parameter naming below both work on this shared state.
            this.HqlContext = cmdText;
            this.Parameters = parameter;
            _ailasName = ailasName;
            // Only the first argument is used, and it must be a member access; a literal such as
            // string.IsNullOrEmpty("x") makes this cast throw.
            var member = (MemberExpression)call.Arguments[0];
            var name = new System.Text.StringBuilder();
            MemberAccessHelper(member, name, true);
            // The member name is made unique against parameters already present, so an earlier
            // condition on the same member is not overwritten.
            string parameterName = Utils.SameParameterNameHelper(member.Member.Name, Parameters);
            Parameters[parameterName] = string.Empty;
            // For path P and parameter N this gives "(P IS NULL OR P = :N)" or "(P IS NOT NULL AND
            // P <> :N)". The parentheses keep the inner OR or AND grouped inside surrounding
            // conditions.
            HqlContext.AppendFormat(_not ? "({0} IS NOT NULL AND {0} <> :{1})" : "({0} IS NULL OR {0} = :{1})", name, parameterName);
            return call;
        }
    }
}
