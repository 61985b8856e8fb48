/*
 * Contract for converting a value into an instance of a requested type.
 */
using System;

namespace Brivenex.QDF.Core.Conversion
{
    public interface IConverter
    {
        Object ConvertTo(Type type, Object value);
    }
}
