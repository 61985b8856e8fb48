using System;
using System.Collections.Generic;
using System.Linq.Expressions;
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

        /// <summary>Hands a list along beside the reply's data (Extra).</summary>
        public static void SetJsonExData(this SysActionResult ret, object data) { ret.Extra = data; }

        /// <summary>
        /// Writes only the named properties of each T in the reply; its other properties are left
        /// out. A path such as p => p.Parent.Name keeps Parent and, inside it, Name.
        /// </summary>
        public static void Visible<T>(this SysActionResult ret, params Expression<Func<T, object>>[] props)
        {
            var names = new HashSet<string>();
            foreach (var prop in props)
            {
                var body = prop.Body is UnaryExpression ? ((UnaryExpression)prop.Body).Operand : prop.Body;
                for (var member = body as MemberExpression; member != null; member = member.Expression as MemberExpression)
                    names.Add(member.Member.Name);
            }
            ret.OnParseProp += (sender, e) =>
            {
                if (!e.Handled && e.Entity is T && !names.Contains(e.PropName))
                    e.Handled = true;
            };
        }
    }
}
