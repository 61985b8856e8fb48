using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Utils
{
    /// <summary>Detail lines posted as a JSON array, and an enum's values for a filter (ProductController.PurchaseOrders).</summary>
    public static class FormatHelper
    {
        public static Hashtable Details<T>(string json, Action<T> each, Func<JObject, T> find, bool isNew) where T : new()
        {
            var lines = new Hashtable();
            foreach (JObject line in string.IsNullOrEmpty(json) ? new JArray() : JArray.Parse(json))
            {
                var item = find == null ? new T() : find(line);
                JsonConvert.PopulateObject(line.ToString(), item);
                each?.Invoke(item);
                lines.Add(lines.Count, item);
            }
            return lines;
        }

        public static Hashtable DetailsUpdate<T>(string json, Action<T> each, Func<JObject, T> find) where T : new()
        {
            return Details(json, each, find, false);
        }

        public static Dictionary<int, string> EnumToST<TEnum>()
        {
            return Enum.GetValues(typeof(TEnum)).Cast<object>().ToDictionary(v => (int)v, v => v.ToString());
        }
    }

    public static class Validation
    {
        public static int CurrentMonth { get { return DateTime.Now.Month; } }
    }

    public static class RequestQueryStrings
    {
        public static string GetQueryString(this HttpRequestBase request, string name)
        {
            return request.QueryString[name];
        }

        public static T GetQueryString<T>(this HttpRequestBase request, string name)
        {
            try
            {
                return (T)Convert.ChangeType(request.QueryString[name], typeof(T));
            }
            catch (Exception)
            {
                return default(T);
            }
        }
    }
}
