using System;
using System.Collections.Generic;
using System.Linq;

namespace Brivenex.QDF.Core.TypeExtensions
{
    public static class TypeExtension
    {
        public static bool IsNullableType(this Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>);
        }

        /// <summary>
        /// True when the type is, implements or derives from the given type.
        /// </summary>
        public static bool IsExtensionInsterface(this Type type, Type iface)
        {
            return iface.IsAssignableFrom(type);
        }

        public static bool IsExtensionInsterfaces(this Type type, Type iface)
        {
            return type.IsExtensionInsterface(iface);
        }

        /// <summary>
        /// The T of an array or IEnumerable&lt;T&gt;; the type itself for string and any other
        /// non-sequence.
        /// </summary>
        public static Type FindElementType(this Type type)
        {
            if (type == typeof(string))
                return type;
            if (type.IsArray)
                return type.GetElementType();
            Type enumerable = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                ? type
                : type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return enumerable == null ? type : enumerable.GetGenericArguments()[0];
        }
    }
}
