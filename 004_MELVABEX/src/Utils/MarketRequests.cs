using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using MELVABEX.Models.Exceptions;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Utils
{
    /// <summary>The posted fields of MarketController.MarketManagement's pages, read as JSON.</summary>
    public static class Web
    {
        /// <summary>The posted field key as JSON (a text that is no JSON as a JSON string; null when not posted).</summary>
        public static JToken GetRequest(string key)
        {
            var text = HttpContext.Current.Request[key];
            if (text == null) return null;
            try
            {
                return JToken.Parse(text);
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
                return new JValue(text);
            }
        }

        /// <summary>The posted request entries (the field HandlerJsonAttribute.REQUEST_KEY).</summary>
        public static JArray GetRequest()
        {
            return GetRequest(HandlerJsonAttribute.REQUEST_KEY) as JArray ?? new JArray();
        }

        public static T GetFormObject<T>(string key)
        {
            var token = GetRequest(key);
            return token == null ? default(T) : token.ToObject<T>();
        }

        /// <summary>Runs a save; a refusal or a failure the program reports (MELVABEXException) is answered with its message.</summary>
        public static SysActionResult SaveOperator(Func<SysActionResult> invoker)
        {
            try
            {
                return invoker();
            }
            catch (MELVABEXException ex)
            {
                return new SysActionResult { Result = false, Message = ex.Message, Code = ex.ErrorCode.ToString() };
            }
        }

        public static T ConvertTo<T>(this JToken token)
        {
            return token == null || token.Type == JTokenType.Null ? default(T) : token.ToString().ConvertTo<T>();
        }

        public static T ConvertTo<T>(this string text)
        {
            if (string.IsNullOrEmpty(text)) return default(T);
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
        }
    }

    public static class Json
    {
        /// <summary>Writes name: text into the entity's JSON.</summary>
        public static bool CreateJsonText(ParseEntityEventArgs args, string name, string text)
        {
            args.JObject[name] = text;
            return true;
        }
    }

    public static class HandlerJsonAttribute
    {
        /// <summary>The field the pages post their request entries in (name chosen: no file gives it).</summary>
        public const string REQUEST_KEY = "Request";
    }

    /// <summary>A list page's query: its filters by name and its page.</summary>
    public class QueryInfo
    {
        public QueryParams QueryParam { get; set; } = new QueryParams();
        public QueryPage PageParam { get; set; } = new QueryPage();
    }

    public class QueryParams : Dictionary<string, string>
    {
        /// <summary>The filter's value, null when not given.</summary>
        public new string this[string key]
        {
            get { string value; return TryGetValue(key, out value) ? value : null; }
        }
    }

    public class QueryPage
    {
        public int PageIndex { get; set; } = 1;
        public int PageSize { get; set; } = 20;
    }

    /// <summary>The rights a market page shows (their names are the JSON keys).</summary>
    public class UserAuthMap
    {
        public bool HasAddAuth { get; set; }
        public bool HasEditAuth { get; set; }
        public bool HasOutIntoAuth { get; set; }
        public bool HasAddMemberAuth { get; set; }
        public bool HasDelMemberAuth { get; set; }
        public bool HasReportOutIntoAuth { get; set; }
        public bool HasReplyAddAuth { get; set; }
        public bool HasReplyDelAuth { get; set; }
        public bool HasReplyUpdateAuth { get; set; }
    }
}
