using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace Brivenex.QDF.LinqToHqlProvider
{
    /// <summary>
    /// 方法解析器：按方法名与声明类型匹配
    /// </summary>
    public interface IMethodVisit
    {
        string MethodName { get; }

        Type DeclaringType { get; }
    }

    /// <summary>
    /// 查询方法（Queryable、QueryableExtension）解析器
    /// </summary>
    public interface IQueryMethodCallVisit : IMethodVisit
    {
        NHibernate.Transform.IResultTransformer ResultTransformer { get; }

        IResultReader ResultReader { get; }

        void CreateQueryFragment(MethodInfo method, Stack<Expression> quotes);
    }

    /// <summary>
    /// 条件中的方法调用解析器：把片断写入hql并登记参数
    /// </summary>
    public interface IExtensionMethodCallVisit : IMethodVisit
    {
        Expression MethodHandler(string ailasName, MethodCallExpression call, StringBuilder hql, Dictionary<string, object> parameters);
    }

    /// <summary>
    /// 表达式求值解析器
    /// </summary>
    public interface IExpressionVisit
    {
        Expression TranslateExpression();
    }
}
