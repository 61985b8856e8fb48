using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Brivenex.QDF.Core.TypeExtensions;

namespace Brivenex.QDF.LinqQueryProviderBase
{
    /// <summary>
    /// 查询提供程序基类：组合查询时只记录表达式树，执行时交给派生类翻译并执行
    /// </summary>
    public abstract class QueryProviderBase : IQueryProvider
    {
        protected QueryProviderBase()
        {
        }

        public IQueryable<S> CreateQuery<S>(Expression expression)
        {
            return new Query<S>(this, expression);
        }

        public IQueryable CreateQuery(Expression expression)
        {
            Type elementType = expression.Type.FindElementType();
            try
            {
                return (IQueryable)Activator.CreateInstance(typeof(Query<>).MakeGenericType(elementType), new object[] { this, expression });
            }
            catch (TargetInvocationException tie)
            {
                throw tie.InnerException;
            }
        }

        public S Execute<S>(Expression expression)
        {
            return (S)Execute(expression);
        }

        public abstract string GetQueryText(Expression expression);

        public abstract object Execute(Expression expression);
    }
}
