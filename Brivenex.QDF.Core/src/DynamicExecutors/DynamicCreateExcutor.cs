/*
 * Builds and runs a compiled delegate that calls a constructor of a given type through the
 * DynamicExecutoBase pipeline. The constructor is either passed in or found from the runtime types
 * of the arguments stored at construction. CreateExecutor turns it into a lambda of the form
 * (instance, args) => new T(args...).
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Collections.Generic;

namespace Brivenex.QDF.Core.DynamicExecutors
{
    public class DynamicCreateExcutor : DynamicExecutoBase
    {
        #region Private Fields

        private Type _type;

        /// <summary>
        /// Arguments kept from construction; both the constructor lookup and every Execute call use
        /// them.
        /// </summary>
        private Object[] _parameters;

        private MemberInfo _member;

        #endregion

        #region Constructors


        public DynamicCreateExcutor(Type type, params Object[] parameters)
            : this(type, null, parameters)
        {

        }

        public DynamicCreateExcutor(Type type, ConstructorInfo constructorInfo = null, params Object[] parameters)
            : base(null)
        {
            _type = type;
            _parameters = parameters;
            _member = constructorInfo;
        }

        #endregion

        #region DynamicExecutoBase 成员

        /// <summary>
        /// Forwards the arguments stored at construction to the base Execute, not the ones given to
        /// this call.
        /// </summary>
        public Object Execute(params Object[] parameters)
        {
            return base.Execute(_parameters);
        }

        /// <summary>
        /// Reads the constructor from Member rather than from memberInfo, so a constructor that
        /// cannot be found surfaces here as an ArgumentException.
        /// </summary>
        protected override Func<object, object[], object> CreateExecutor(MemberInfo memberInfo, ParameterExpression instanceExp, ParameterExpression parameterExps)
        {
            ConstructorInfo constructorInfo = Member as ConstructorInfo;
            if (constructorInfo == null)
            {
                throw new ArgumentException("无法找到对应构造函数元数据", "memberInfo");
            }
            ParameterInfo[] paraInfos = constructorInfo.GetParameters();

            //initializer the constructor function parameters type array
            IEnumerable<Expression> parameterExpressions = CreateParameters(parameterExps, paraInfos);
            NewExpression newExpression = Expression.New(constructorInfo, parameterExpressions);
            //(ExpectInstance,Args) => new T(Arg0,...,Argn)
            return Expression.Lambda<Func<Object, Object[], Object>>(newExpression, instanceExp, parameterExps).Compile();
        }

        protected override MemberInfo Member
        {
            get
            {
                // The lookup runs once and is cached. It matches a public constructor by the
                // runtime type of each stored argument: arguments ("a", 5) give String, Int32, and
                // no arguments give an empty array, which selects the parameterless constructor.
                // GetConstructor returns null when nothing matches.
                if (_member == null)
                {
                    _member = _type.GetConstructor(_parameters.Aggregate(new List<Type>(_parameters.Length), (result, t) =>
                          {
                              result.Add(t.GetType());
                              return result;
                          }).ToArray());
                }
                return _member;
            }
        }

        #endregion

    }
}
