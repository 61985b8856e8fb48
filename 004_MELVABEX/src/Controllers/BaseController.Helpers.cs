using System;
using System.Collections.Generic;
using System.Linq;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
    public partial class BaseController
    {
        /// <summary>
        /// Dictionary texts for the listed properties (see OnParseApplyDict); dids limits the
        /// dictionaries read.
        /// </summary>
        protected virtual EventHandler<ParsePropEventArgs> OnParseDict(ICBCRMQueryFactory factory, List<string> PropNames, List<long> dids = null)
        {
            var query = factory.Query<DictionaryData>();
            if (dids != null && dids.Count > 0)
                query = query.Where(d => dids.Contains(d.DictionaryId));
            return OnParseApplyDict(query.ToList(), PropNames);
        }

        /// <summary>
        /// Writes each listed property holding a user as {Id, Name} (the keys can be renamed).
        /// </summary>
        protected virtual EventHandler<ParsePropEventArgs> OnParseUser(string PropNames, string idKey = null, string nameKey = null)
        {
            var plist = PropNames.Split(',').ToList();
            return (sender, args) =>
            {
                var user = args.Val as User;
                if (args.Handled || user == null || plist.IndexOf(args.PropName) == -1)
                    return;
                args.Handled = true;
                args.JObject[args.PropName] = new JObject(new JProperty(idKey ?? "Id", user.Id), new JProperty(nameKey ?? "Name", user.FullName));
            };
        }
    }
}
