using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Brivenex.QDF.Core.DynamicExecutors
{
    /// <summary>
    /// Calls one method of an instance (or a static method) through a compiled delegate; a void
    /// method returns null.
    /// </summary>
    public class DynamicMethodExecutor : DynamicExecutoBase
    {
        private readonly MethodInfo _method;

        public DynamicMethodExecutor(object instance, MethodInfo method)
            : base(instance)
        {
            _method = method;
        }

        protected override MemberInfo Member
        {
            get { return _method; }
        }

        protected override Func<object, object[], object> CreateExecutor(MemberInfo memberInfo, ParameterExpression instanceExp, ParameterExpression parameterExps)
        {
            MethodInfo method = (MethodInfo)memberInfo;
            Expression instance = method.IsStatic ? null : Expression.Convert(instanceExp, method.ReflectedType);
            Expression call = Expression.Call(instance, method, CreateParameters(parameterExps, method.GetParameters()));
            Expression body = method.ReturnType == typeof(void)
                ? (Expression)Expression.Block(call, Expression.Constant(null))
                : Expression.Convert(call, typeof(object));
            return Expression.Lambda<Func<object, object[], object>>(body, instanceExp, parameterExps).Compile();
        }
    }
}
