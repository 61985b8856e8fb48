using System;
using System.Collections.Specialized;
using System.Reflection;

namespace MELVABEX.Utils
{
    /// <summary>Reads a named value of a posted form, or of an object's property (KnowledgeController.CatalogTree).</summary>
    public static class Toolkit
    {
        /// <summary>The named value as the default's type; the default when it is missing, empty or not of that type.</summary>
        public static T GetParameter<T>(object source, string name, T defaultValue)
        {
            object value = GetParameter(source, name, (object)null);
            if (value == null || "".Equals(value)) return defaultValue;
            try
            {
                return (T)Convert.ChangeType(value, typeof(T));
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                return defaultValue;
            }
        }

        /// <summary>The named value as it stands (a form's text, a property's value, the name read without case); the default when missing.</summary>
        public static object GetParameter(object source, string name, object defaultValue)
        {
            var form = source as NameValueCollection;
            if (form != null) return form[name] ?? defaultValue;
            var prop = source == null ? null : source.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            return prop == null ? defaultValue : prop.GetValue(source, null) ?? defaultValue;
        }

        /// <summary>The value at a dotted property path ("MemberGrade.Name"), null where a step is missing or null (CustomerController.ListExport).</summary>
        public static object GetPath(object source, string path)
        {
            foreach (var name in path.Split('.'))
            {
                if (source == null) return null;
                source = GetParameter(source, name, (object)null);
            }
            return source;
        }
    }
}
