using System;
using System.Collections;
using System.Reflection;
using Brivenex.QDF.Core.Conversion;
using Brivenex.QDF.Core.TypeExtensions;

namespace Brivenex.QDF.Core.IProtocols
{
    /// <summary>
    /// One property of a type as a protocol sees it: its (possibly renamed) name, the converter
    /// used to read its text and the protocol for its elements.
    /// </summary>
    public class PropertyEntity : ITarget
    {
        private class DefaultConverter : IConverter
        {
            public Object ConvertTo(Type type, Object value)
            {
                return ConversionHelper.ChangeType(value, type);
            }
        }

        private static readonly IConverter _defaultConverter = new DefaultConverter();

        public PropertyEntity(PropertyInfo propertyInfo)
        {
            PropertyInfo = propertyInfo;
            Name = propertyInfo.Name;
            Conveter = _defaultConverter;
        }

        public PropertyInfo PropertyInfo { get; private set; }

        public string Name { get; private set; }

        public IConverter Conveter { get; private set; }

        public IProtocol Protocol { get; private set; }

        /// <summary>
        /// Value-like types (primitives, enums, string, decimal, DateTime, Guid and their nullable
        /// forms); collections and other classes are not.
        /// </summary>
        public bool IsSerializable
        {
            get
            {
                Type type = PropertyInfo.PropertyType;
                if (type.IsNullableType())
                    type = type.GetGenericArguments()[0];
                return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                    || type == typeof(DateTime) || type == typeof(Guid) || type == typeof(TimeSpan);
            }
        }

        public bool IsEnumerableGenericType
        {
            get
            {
                Type type = PropertyInfo.PropertyType;
                return type != typeof(string) && type.IsExtensionInsterface(typeof(IEnumerable)) && type.IsGenericType;
            }
        }

        public void ChangeName(string name)
        {
            Name = name;
        }

        public void Converter(IConverter converter)
        {
            Conveter = converter ?? _defaultConverter;
        }

        public void EnableProtocol(IProtocol protocol)
        {
            Protocol = protocol;
        }
    }
}
