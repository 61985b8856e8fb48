/*
 * Turns Fetch selectors into HQL join clauses and splices them into the shared command text before
 * its first where. The constructor checks the join keyword against a pattern. CreateQueryFragment
 * then walks the argument stack that QueryTranslate gathered for the method. It keeps plain member
 * accesses to non-value, non-string types and non-null constants, and builds one "<join> <member>
 * " piece for each. QueryTranslate writes "FROM entity alias WHERE 1=1 " and the Where conditions
 * before this visitor runs, so inserting at the where keyword puts the joins between the alias and
 * the conditions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Collections;
using Brivenex.QDF.LinqToHqlProvider.Transform;

namespace Brivenex.QDF.LinqToHqlProvider.ExpressionVisit
{
    /// <summary>
    /// 表示处理连接查询的类
    /// </summary>
    internal abstract class JoinVisitBase : QueryVisitBase, IQueryMethodCallVisit
    {
        private string _joinType = string.Empty;
        private static readonly Regex _whereReg = new Regex("\\bwhere\\b", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// The pattern is unanchored and its alternation splits at LEFT and RIGHT, so any join type
        /// containing either word passes, and "LEFT OUTER JOIN FETCH" from FetchMethodVisit passes
        /// through LEFT. The INNER branch needs INNER, an optional OUTER, JOIN and FETC in that
        /// sequence.
        /// </summary>
        private static readonly Regex _join= new Regex("(?:LEFT|RIGHT|INNER\\s+(OUTER\\s)?JOIN\\s+FETCH*?)" ,RegexOptions.IgnoreCase | RegexOptions.Compiled);
        public abstract  string MethodName { get;}
        public JoinVisitBase(string  joinType, StringBuilder hqlContext, Dictionary<string, object> parameters, string aliasName) :
            base(hqlContext, parameters,aliasName)
        {
            if(!_join.IsMatch(joinType))
            {
                throw new ArgumentException("只允许使用 LEFT JOIN， RIGHT JOIN，INNER JOIN，INNER JOIN FETCH，LEFT JOIN FETCH，LEFT JOIN OUTER FETCH 连接表查询方式");
            }
            _joinType = joinType;
        }
        /// <summary> 对应方法的结果返回读取器 </summary>
        public IResultReader ResultReader { get { return null; } }
        /// <summary> 对应结果集的构造器 </summary>
        public NHibernate.Transform.IResultTransformer ResultTransformer { get { return null; } }

        public void CreateQueryFragment(MethodInfo methodInfo, Stack<Expression> quotes)
        {
            // MergeSameMethod stores null for a call that has only its source argument, so a null
            // stack means there is nothing to join.
            if(quotes == null)
            {
                return;
            }
            var str = new StringBuilder(10);
            // The stack is read top first. MergeSameMethod pushes an outer call's selector before
            // recursing into its source, so Fetch(a).Fetch(b) yields a then b and the joins follow
            // call order.
            foreach(var q  in quotes)
            {
                var e =StripQuotes(q);
                var lambda = e as LambdaExpression;
                var constant = e as ConstantExpression;
                if(lambda != null)
                {
                    var mmExpress = lambda.Body as MemberExpression;
                    // Only a plain member access such as c => c.Orders is joined. Any other lambda
                    // body, and a plain value (c => c.ParentId: no association to join), is skipped
                    // silently.
                    if(mmExpress != null && !mmExpress.Type.IsValueType && mmExpress.Type != typeof(string))
                    {
                        str.AppendFormat("{1} {0} ", MemberNameFormat(mmExpress.ToString()), _joinType);
                    }
                }
                else if(constant != null && constant.Value != null)
                {
                    // A non-null constant is joined by its ToString text, so a member path given
                    // as a value is joined like a selector.
                    str.AppendFormat("{1} {0} ", MemberNameFormat(constant.Value.ToString()), _joinType);
                }
            
            }
            if(str.Length>0)
            {
                // The regex ignores case and matches "where" only as a whole word.
                // With no match, the joins go at the end of the query.
                var match = _whereReg.Match(HqlContext.ToString());
                var index = match.Success ? match.Index : HqlContext.Length;
                HqlContext.Insert(index, str);
            }

        }

        public Type DeclaringType
        {
            get { return typeof(QueryableExtension); }
        }
    }

    /// <summary>
    /// 表示处理  Fetch(c=>c.Member) 方法的类
    /// </summary>
    internal sealed class FetchMethodVisit : JoinVisitBase, IQueryMethodCallVisit
    {
       public FetchMethodVisit(StringBuilder hqlContext, Dictionary<string, object> parameters, string ailasName) : base("LEFT OUTER JOIN FETCH", hqlContext, parameters, ailasName) { }

        public override string MethodName
        {
            get { return "Fetch"; }
        }
    }
}
