/*
 * Builds one GROUP BY list from every QueryGroupBy selector and appends it to the shared command
 * text. QueryTranslate runs it right after the Where conditions, so the clause lands after them
 * and before any ORDER BY text. Each selector must be a quoted lambda whose body is either a
 * member access or a new expression whose arguments are all member accesses; other shapes fail the
 * casts with InvalidCastException. MemberAccessHelper writes each member into the list.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Collections.Generic;
using System.Collections;

namespace Brivenex.QDF.LinqToHqlProvider.ExpressionVisit
{
    /// <summary>
    ///表示实现分组查询的类
    /// example
    /// Groupby：db.Table.QueryGroupBy(r=>r.RowName).Select(r=>r.RowName+" "+Function.Count(2)).ToList<T>()
    ///方法：select [fieldName] from [Table] group by [fieldName] 
    /// </summary>
    internal sealed class QueryGroupByMethodVisit : QueryVisitBase, IQueryMethodCallVisit
    {
        public QueryGroupByMethodVisit(StringBuilder hqlContext, Dictionary<string, object> parameters, string aliasName)
            : base(hqlContext, parameters, aliasName)
        {
        }
        /// <summary> 对应方法的结果返回读取器 </summary>
        public IResultReader ResultReader { get { return null; } }
        /// <summary> 对应结果集的构造器 </summary>
        public NHibernate.Transform.IResultTransformer ResultTransformer { get { return null; } }
        /// <summary>
        /// gnumIndex counts the selectors already written and cnt counts the arguments within one
        /// new expression, so a comma goes before every column but the first. QueryGroupBy(r =&gt;
        /// new { r.A, r.B }).QueryGroupBy(r =&gt; r.C) yields A, B and C joined by commas, earliest
        /// selector first.
        /// </summary>
        public void CreateQueryFragment(MethodInfo methodInfo, Stack<Expression> quotes)
        {
            var groupMember = new StringBuilder(20);
            var gnumIndex = 0;
            foreach(var quote in quotes)
            {
                // The quote is unwrapped by direct casts, so a selector that is not a quoted
                // lambda throws here.
                var lambda = ((LambdaExpression)((UnaryExpression)quote).Operand).Body;
                if(lambda is NewExpression)
                {
                   var newExpress = lambda as NewExpression;
                    var cnt = 0;
                    foreach(var m in  newExpress.Arguments)
                    {
                        if(cnt>0 || gnumIndex>0)
                        {
                            groupMember.Append(",");
                        }
                        GroupByHelper(m, groupMember);
                        cnt++;
                    }
                    gnumIndex++;
                    continue;
                }
                if(gnumIndex>0)
                {
                    groupMember.Append(",");
                }
                GroupByHelper(lambda, groupMember);
                gnumIndex++;
            }
             
            if(groupMember.Length>0)
            {
                HqlContext.AppendFormat(" GROUP BY {0}", groupMember);
            }
        }
        private void GroupByHelper(Expression lambda, StringBuilder groupMember)
        {
             MemberAccessHelper((MemberExpression)lambda, groupMember, false);
        }

        public string MethodName
        {
            get { return "QueryGroupBy"; }
        }

        public Type DeclaringType
        {
            get { return typeof(QueryableExtension); }
        }
    }
}
