/*
 * Turns Select selectors into a column list placed in front of the shared command text and, for a
 * new expression, builds the result transformer. A body that is a new expression is visited
 * through the base visitor. VisitNew stores a TypeSafeConstructorMemberInitResultTransformer for
 * it, which QueryTranslate collects from ResultTransformer. Any other body is written as formatted
 * member text, and the list is inserted at position zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using Brivenex.QDF.LinqToHqlProvider.Transform;

namespace Brivenex.QDF.LinqToHqlProvider.ExpressionVisit
{
    /// <summary>
    /// 表示处理Select方法的类
    /// </summary>
    internal sealed class SelectMethodVisit : QueryVisitBase, IQueryMethodCallVisit
    {
        private NHibernate.Transform.IResultTransformer _resultTransformer;
        public SelectMethodVisit(StringBuilder hqlContext, Dictionary<string, object> parameters, string aliasName) : base(hqlContext, parameters, aliasName) { }
        /// <summary>
        ///  访问New表达式 并转成Select 的Hql查询片断。
        /// </summary>
        /// <param name="nex">表示New表达式的一个实例。</param> 
        /// <returns>
        ///  该New表达式。
        /// </returns>
        protected override Expression VisitNew(NewExpression nex)
        {
            base.VisitNew(nex);
            // Each visited new expression replaces the transformer, so the last one visited is the
            // one QueryTranslate collects.
            _resultTransformer = new TypeSafeConstructorMemberInitResultTransformer(nex);
            return nex;
        }
        /// <summary> 对应方法的结果返回读取器 </summary>
        public IResultReader ResultReader { get { return null; } }
        /// <summary> 对应结果集的构造器 </summary>
        public NHibernate.Transform.IResultTransformer ResultTransformer { get { return _resultTransformer; } }

        public void CreateQueryFragment(MethodInfo methodInfo, Stack<Expression> quotes)
        {
            var selectContext = new StringBuilder(20 * quotes.Count);
            int selectIndex = 0;
            foreach (var quote in quotes)
            {
                var lambda = StripQuotes(quote) as LambdaExpression;
                if(lambda != null)
                {
                    if(lambda.Body is NewExpression)
                    {
                        Visit(lambda.Body);
                    }
                    else
                    {
                        // selectIndex also counts new-expression bodies, so a plain body that
                        // follows one still gets a leading comma.
                        if (selectIndex > 0)
                        {
                            selectContext.Append(",");
                        }
                        selectContext.AppendFormat("{0} ", MemberNameFormat(lambda.Body.ToString()));
                    }
                  
                    selectIndex++;
                }
                
            }
            if (selectContext.Length > 0)
            {
                // When the text still passes IsFromStart, the list goes in as is. Otherwise a
                // trailing comma separates the new list from the text already at the front.
                // Example: Select(u => u.Name) on "FROM User u WHERE 1=1 " gives the formatted
                // Name and a space ahead of FROM, and Translate then adds "SELECT ".
                HqlContext.Insert(0, (Utils.IsFromStart(HqlContext.ToString()) ? selectContext : selectContext.Append(",")));
            }
        }

        public string MethodName
        {
            get { return "Select"; }
        }

        public Type DeclaringType
        {
            get { return typeof(Queryable); }
        }
    }
}
