using System;
using System.Collections.Generic;
using System.Dynamic;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
    public partial class MarketController
    {
        /// <summary>
        /// The selector form of OnParseUser (MarketController.Lookups): the selector picks the user out of a property's
        /// value, and a property whose selected value is a user is written as {Id, Name}, as the named form writes it.
        /// </summary>
        protected virtual EventHandler<ParsePropEventArgs> OnParseUser(Func<object, object> selector, string idKey, string nameKey)
        {
            return (sender, args) =>
            {
                var user = selector(args.Val) as User;
                if (args.Handled || user == null)
                    return;
                args.Handled = true;
                args.JObject[args.PropName] = new JObject(new JProperty(idKey ?? "Id", user.Id), new JProperty(nameKey ?? "Name", user.FullName));
            };
        }
    }

    /// <summary>Adds a named value to an ExpandoObject, the way MarketController.Lookups fills its drop-down replies.</summary>
    internal static class ExpandoObjectExtensions
    {
        public static void Add(this ExpandoObject obj, string key, object value)
        {
            ((IDictionary<string, object>)obj).Add(key, value);
        }
    }
}
