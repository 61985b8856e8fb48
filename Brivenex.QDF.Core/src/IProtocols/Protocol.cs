using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Linq.Expressions;
using Brivenex.QDF.Core.Conversion;

namespace Brivenex.QDF.Core.IProtocols
{
    /// <summary>
    ///  Every surface into writing in a way that one is chained，while the next operation,
    ///  firstly calling the before operation,that is encapsulated in a lower context.
    ///  such as calling name menthod ,before that we firstly call ignore or selected method for 
    ///  filter information.then chain a convert method ,the previous scene will be duplicated below 
    ///  state,then invoke convert method.Therefore,each operation is stateful and you can need not 
    ///  worry about the equality of different object.
    /// </summary>
    /// <typeparam name="T">The type that is transform</typeparam>
    public class Protocol<T> : IProtocol<T>
    {
        /// <summary>
        /// Every fluent call forwards to this single shared implementation, so rules accumulate in
        /// the order the calls are made.
        /// </summary>
        private IProtocol _protocol;

        /// <summary>
        /// 构造默认协议，告诉构造器，应该对整个对象T采取何种序列化。
        /// </summary>
        public Protocol()
        {
            // Uses the public properties of T, not of the runtime type of any instance.
            _protocol = new ProtocolImpl(typeof(T).GetProperties());
        }
        public IProtocol IProtocol
        {
            get { return _protocol; }
        }

        /// <summary>
        /// the member name is name.
        /// </summary>
        /// <typeparam name="TProperty">TProperty</typeparam>
        /// <param name="nameExp">nameExp</param>
        /// <param name="name">name</param>
        /// <returns>IProtocol</returns>
        public IProtocol<T> Name<TProperty>(Expression<Func<T, TProperty>> nameExp, string name)
        {
            // With Translate(true) only a single member access like p => p.A is recognised.
            // Anything else yields null, and Name(PropertyInfo, ...) is then called with null.
            _protocol.Name(new ProtocolExpressionTranslate(nameExp)
                    .Translate(true)
                        .FirstOrDefault(), name);
            return this;
        }
        /// <summary>
        /// ignoreExp`s member name will be ignored.
        /// such as p=>new {p.A,p.B}, p.A and p.B will be ignored.
        /// </summary>
        /// <typeparam name="TProperty">TProperty</typeparam>
        /// <param name="igonerExp">ignoreExp</param>
        /// <returns>IProtocol</returns>
        public IProtocol<T> Ignore<TProperty>(Expression<Func<T, TProperty>> igonerExp)
        {
            // Accepts either p => p.A or p => new { p.A, p.B }. A body of any other shape ignores
            // nothing.
            _protocol.Ignore(new ProtocolExpressionTranslate(igonerExp).Translate(false));
            return this;
        }
        /// <summary>
        ///  selected method is used to designated one or several member that is wrapped by 
        ///  a simple linq lambda expression. This method will be working in a situation that one based object is  wrapped by 
        ///  a linq lambda new expression,that is to say，the p=>new{p.A,p.B},p If you want the A and B`s member serializable,
        ///  you must invoke selected method to designated which be serialized。Currently,only if When p.A and p.B is a element type
        ///  of System.Collection,is mean supporting serializable，
        /// </summary>
        /// <typeparam name="TProperty">TProperty</typeparam>
        /// <param name="simpleExp">simpleExp</param>
        /// <returns>IProtocol</returns>
        public IProtocol<T> Selected<TProperty>(Expression<Func<T, TProperty>> simpleExp)
        {
            _protocol.Selected(new ProtocolExpressionTranslate(simpleExp).Translate(false));
            return this;
        }

        public IProtocol<T> Convert<TProperty>(Expression<Func<T, TProperty>> conExp, IConverter converter)
        {
            // Translate(true), so a converter applies to one member only. An anonymous-type
            // expression yields an empty list, and no converter is set.
            _protocol.Converter(new ProtocolExpressionTranslate(conExp)
                  .Translate(true), converter);
            return this;
        }

        public IProtocol<T> ElementProtocol<TProperty, TType>(Expression<Func<T, TProperty>> protocolExp, IProtocol<TType> serializetionprotocol = null)
        {
            _protocol.ElementProtocol(new ProtocolExpressionTranslate(protocolExp)
                   .Translate(true)
                        .FirstOrDefault()
                         , serializetionprotocol != null ? serializetionprotocol.IProtocol : null);
            return this;
        }

        public IProtocol<T> All(ProtocolFalge protocolFalge)
        {
            _protocol.All(protocolFalge);
            return this;
        }

        public IProtocol<T> Prefix(string preFixName)
        {
            _protocol.Prefix(preFixName);
            return this;
        }

        public IProtocol<T> Sufix(string suFixName)
        {
            _protocol.Sufix(suFixName);
            return this;
        }

        /// <summary>
        /// 翻译linq lambda 表达式
        /// </summary>
        private class ProtocolExpressionTranslate
        {
            private Expression _expression;
            public ProtocolExpressionTranslate(Expression expression)
            {
                _expression = expression;
            }
            /// <summary>
            /// When ignoreNewExp is false, each argument of an anonymous-type body must be a plain
            /// property access. Otherwise the cast throws: a NullReferenceException for a
            /// non-member argument, or an InvalidCastException for a field. An empty new { } falls
            /// through and returns an empty list.
            /// </summary>
            public IEnumerable<PropertyInfo> Translate(bool ignoreNewExp)
            {
                IList<PropertyInfo> properties = new List<PropertyInfo>(10);
                var lambdaExp = _expression as LambdaExpression;
                if (lambdaExp == null) return properties;
                var newExp = lambdaExp.Body as NewExpression;
                var argumentExp = lambdaExp.Body as MemberExpression;
                #region 不忽略匿名类型时对匿名类型的提取方法
                if (!ignoreNewExp && newExp != null)
                {
                    var memberExpsions = newExp.Arguments;
                    foreach (var ar in memberExpsions)
                    {
                        properties.Add((PropertyInfo)(ar as MemberExpression).Member);
                    }
                    if (properties.Count > 0) return properties;
                }
                #endregion
                if (argumentExp != null)
                {
                    properties.Add((PropertyInfo)argumentExp.Member);
                }
                return properties;
            }
        }
    }
}
