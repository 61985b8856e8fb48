/*
 * Converts a value to a target type for property assignment, covering enums, nullable wrappers,
 * dates, Guids and IConvertible types, and returns the input unchanged when no conversion applies.
 */
using System;
using Brivenex.QDF.Core.TypeExtensions;
namespace Brivenex.QDF.Core.Conversion
{
    public class ConversionHelper
    {
        private static object ConverEnum(object value, Type conversionType)
        {
            // Strings are parsed by enum member name or numeric text; other values such as
            // integers are mapped by their numeric value.
            if (value is string)
                return Enum.Parse(conversionType, value as string);
            return Enum.ToObject(conversionType, value);
        }
        public static object ChangeType(object value, Type conversionType)
        {
            try
            {
                if (value != null && !conversionType.IsAssignableFrom(value.GetType()))
                {
                    if (conversionType.IsNullableType())
                    {
                        Type type = conversionType.GetGenericArguments()[0];
                        if (type.IsEnum)
                            return Activator.CreateInstance(conversionType, ConverEnum(value, type));
                        else  
                        {
                            DateTime dt;
                            // For a nullable DateTime target, text that parses as a date returns
                            // a DateTime. Other nullable targets are converted to their
                            // underlying type below.
                            if (type == typeof(DateTime) && DateTime.TryParse(value.ToString(), out dt))
                            {
                                return dt;
                            }
                        }
                        // Other nullable targets fall through as their underlying type, e.g. int?
                        // with "42" ends in Convert.ChangeType("42", typeof(int)) and returns 42.
                        conversionType = type;
                    }
                    else if (conversionType.IsEnum)
                    {
                        return ConverEnum(value, conversionType);
                    }
                    Guid guid;
                    if (Guid.TryParse(value.ToString(), out guid))
                    {
                        return guid;
                    }
                    // Empty text cannot become a number or date, so it is returned unchanged
                    // rather than converted.
                    if (String.IsNullOrEmpty(value.ToString()) && conversionType != typeof(String))
                    {
                        return value;
                    }
                    return Convert.ChangeType(value, conversionType);
                }
                return value;
            }
            catch (InvalidCastException)
            {
                // Only InvalidCastException falls back to the input; FormatException or
                // OverflowException from the conversions propagate to the caller.
                return value;
            }
        }
    }
}
