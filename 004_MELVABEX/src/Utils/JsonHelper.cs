using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Utils
{
    /// <summary>
    /// Walks the records a request posts as JSON: each property of <c>shape</c> names a request
    /// field holding one record or an array of them, and its value is a record of the type they are read as.
    /// </summary>
    public static class JsonHelper
    {
        /// <summary>Hands each posted record of type T to <paramref name="each"/>.</summary>
        public static void JsonForeach<T>(HttpRequestBase request, Action<T> each, object shape)
        {
            foreach (var record in Records(request, shape).OfType<T>())
            {
                each(record);
            }
        }

        /// <summary>Hands each posted record to <paramref name="each"/> and returns what it gives back.</summary>
        public static List<object> JsonForeach(HttpRequestBase request, Func<object, object> each, object shape)
        {
            return Records(request, shape).Select(each).ToList();
        }

        private static IEnumerable<object> Records(HttpRequestBase request, object shape)
        {
            foreach (var field in shape.GetType().GetProperties())
            {
                var text = request[field.Name];
                if (string.IsNullOrWhiteSpace(text))
                {
                    continue;
                }
                var token = JToken.Parse(text);
                var type = field.GetValue(shape, null).GetType();
                foreach (var item in token is JArray ? (IEnumerable<JToken>)token : new[] { token })
                {
                    yield return item.ToObject(type);
                }
            }
        }
    }
}
