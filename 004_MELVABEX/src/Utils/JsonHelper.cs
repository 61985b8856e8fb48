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
        /// <summary>The record of type T the JSON text holds.</summary>
        public static T JsonToEntity<T>(string json)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
        }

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

        /// <summary>The object as JSON text.</summary>
        public static string ToJsonString(this object value)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(value);
        }

        /// <summary>A JSON object's properties, objects read as dictionaries and arrays as lists.</summary>
        public static Dictionary<string, object> ParseMap(string json)
        {
            return (Dictionary<string, object>)Plain(JToken.Parse(json));
        }

        /// <summary>A JSON array's items, objects read as dictionaries and arrays as lists.</summary>
        public static List<object> ParseCollection(string json)
        {
            return (List<object>)Plain(JToken.Parse(json));
        }

        private static object Plain(JToken token)
        {
            if (token is JObject) return ((JObject)token).Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
            if (token is JArray) return token.Select(Plain).ToList();
            return ((JValue)token).Value;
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
