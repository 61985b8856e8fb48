/*
 * Holds lookup lists, the current membership and a key for a knowledge list, and hooks a result's
 * parse events so that matching entities gain permission flags and the current user's group. Call
 * ConfigureResult only after curr is set, because ParseEntity reads curr for each matching entity.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Data.OleDb;
using MELVABEX.Models;
using System.Data.Common;

namespace MELVABEX.Controllers
{
    public partial class KnowledgeController : BaseController
    {
        private sealed partial class KnowledgeListContext
        {
            public List<Group> groups;
            public List<Post> posts;
            public List<User> users;
            public List<KnowledgeCategory> categorys;
            public List<Category> dicts;
            public MemberShip curr;
            public string key;

            public void ConfigureResult(SysActionResult ret)
            {
                // Each call adds another subscription, so configuring the same result twice runs
                // each handler twice.
                ret.OnParseEntity += new EventHandler<ParseEntityEventArgs>(ParseEntity);
                ret.OnParseProp += new EventHandler<ParsePropEventArgs>(OnParseProp);
            }

            public void ParseEntity(object sender, ParseEntityEventArgs args)
            {
                // The two property names differ, so at most one branch runs for each entity.
                if (args.PropName.Equals("str89878"))
                {
                    // JObject.Add throws if the property already exists, so the entity must not
                    // already carry these keys.
                    args.JObject.Add("str20014", curr.HasAuthorize(8010002L, 0L, AuthCheckBehavior.Return));
                    args.JObject.Add("str19944", curr.HasAuthorize(8010004L, 0L, AuthCheckBehavior.Return));
                    // With no current group, the id falls back to 0 and the name to an empty
                    // string.
                    args.JObject.Add("str296690", curr.Current.Group != null ? curr.Current.Group.Id : 0L);
                    args.JObject.Add("str296716", curr.Current.Group != null ? curr.Current.Group.Name : "");
                }
                if (args.PropName.Equals("str37638"))
                {
                    args.JObject.Add("str19932", curr.HasAuthorize(8010003L, 0L, AuthCheckBehavior.Return));
                    args.JObject.Add("str19944", curr.HasAuthorize(8010004L, 0L, AuthCheckBehavior.Return));
                    args.JObject.Add("str29066", curr.HasAuthorize(8010005L, 0L, AuthCheckBehavior.Return));
                }
            }
        }
    }
}
