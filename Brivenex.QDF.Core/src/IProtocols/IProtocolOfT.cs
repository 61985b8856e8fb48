/*
 * Declares a typed, fluent counterpart to IProtocol. Properties of T are picked with lambda
 * expressions instead of PropertyInfo or strings, each method returns the protocol for chaining,
 * and the IProtocol property exposes the untyped form.
 */
using System;
using System.Linq.Expressions;
using Brivenex.QDF.Core.Conversion;

namespace Brivenex.QDF.Core.IProtocols
{
    public interface IProtocol<T>
    {
        IProtocol<T> Convert<TProperty>(Expression<Func<T, TProperty>> conExp, IConverter converter);

        /// <summary>
        /// The nested protocol argument defaults to null.
        /// </summary>
        IProtocol<T> ElementProtocol<TProperty, TType>(Expression<Func<T, TProperty>> protocolExp, IProtocol<TType> serializetionprotocol = null);
   
        IProtocol<T> Ignore<TProperty>(Expression<Func<T, TProperty>> igonerExp);

        IProtocol<T> Name<TProperty>(Expression<Func<T, TProperty>> nameExp, string name);

        IProtocol<T> Selected<TProperty>(Expression<Func<T, TProperty>> simpleExp);

        IProtocol<T> All(ProtocolFalge protocolFalge);

        IProtocol<T> Prefix(string preFixName);

        IProtocol<T> Sufix(string suFixName);

        IProtocol IProtocol { get; }
    }
}
