/*
 * Declares a reflection-based contract for configuring how an object's properties are handled.
 * Each option can be given either as PropertyInfo objects or as property-name strings, and the
 * configured results are exposed as a set of PropertyEntity values.
 */
using System.Collections.Generic;
using System.Reflection;
using Brivenex.QDF.Core.Conversion;

namespace Brivenex.QDF.Core.IProtocols
{
    public interface IProtocol
    {
        ISet<PropertyEntity> PropertyEntities { get; }

        void Name(PropertyInfo propertyInfo, string name);

        void Name(string oldPropertyName, string name);

        void Ignore(IEnumerable<PropertyInfo> propertyInfos);

        void Ignore(params string[] propertyNames);

        void Selected(IEnumerable<PropertyInfo> propertyInfos);

        void Selected(params string[] propertyNames);

        void Converter(IEnumerable<PropertyInfo> propertyInfos, IConverter converter);

        void Converter(IConverter converter, params string[] propertyNames);

        void ElementProtocol(PropertyInfo propertyInfo, IProtocol protocol);

        void ElementProtocol(string propertyName, IProtocol protocol);

        /// <summary>
        /// Sets the default rule from ProtocolFalge, either Igonre or Selected.
        /// </summary>
        void All(ProtocolFalge protocolFalge);

        void Prefix(string preFixName);

        void Sufix(string suFixName);
    }
}
