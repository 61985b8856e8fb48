using Newtonsoft.Json.Linq;

namespace MELVABEX.Utils
{
    /// <summary>
    /// Extra fields of a reply: a named value written beside the reply's own data.
    /// </summary>
    public static class SysActionResultExtensions
    {
        /// <summary>Writes name = value into the reply's data object when it is written.</summary>
        public static void RegCustomAction(this SysActionResult ret, string name, object value)
        {
            ret.OnParseEntity += (sender, e) =>
            {
                if (e.Entity == ret.Data && e.JObject != null)
                {
                    e.JObject[name] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                }
            };
        }
    }
}
