using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace Brivenex.QDF.Core.DynamicExecutors
{
    /// <summary>
    /// Compiles a call on a member once and runs it with an object[] of arguments.
    /// </summary>
    public abstract class DynamicExecutoBase
    {
        private readonly object _instance;

        private Func<object, object[], object> _executor;

        protected DynamicExecutoBase(object instance)
        {
            _instance = instance;
        }

        public object Execute(params object[] args)
        {
            if (_executor == null)
            {
                _executor = CreateExecutor(Member, Expression.Parameter(typeof(object), "instance"), Expression.Parameter(typeof(object[]), "args"));
            }
            return _executor(_instance, args);
        }

        protected IEnumerable<Expression> CreateParameters(ParameterExpression args, ParameterInfo[] infos)
        {
            for (int i = 0; i < infos.Length; i++)
            {
                yield return Expression.Convert(Expression.ArrayIndex(args, Expression.Constant(i)), infos[i].ParameterType);
            }
        }

        protected abstract Func<object, object[], object> CreateExecutor(MemberInfo memberInfo, ParameterExpression instanceExp, ParameterExpression parameterExps);

        protected abstract MemberInfo Member { get; }
    }
}
