/*
 * Hooks handlers onto a SysActionResult so that, while it turns entities into JSON, extra fields
 * are written next to certain properties. SetAuthorize adds permission flags for the given member,
 * and SetProps turns user, group, dictionary and flag values into readable fields. Both only
 * subscribe with +=, so they must run before the result parses its entities. The group and
 * dictionary lists are captured by the handler and searched on every matching property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using System.Text.RegularExpressions;
using System.Data;
using NHibernate;
using System.Linq.Expressions;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    public partial class HRController : BaseController
    {

        /// <summary>
        /// 处理权限
        /// </summary>
        /// <param name="ret"></param>
        /// <param name="memberShip"></param>
        void SetAuthorize(SysActionResult ret, MemberShip memberShip)
        {
            // Each flag is the value HasAuthorize returns for that code, with 0L as the second
            // argument.
            ret.OnParseEntity += (sender, args) =>
            {
                if (args.PropName.Equals("EntityPropA"))
                {
                    // JObject.Add throws when the key already exists, unlike the indexer used
                    // below.
                    args.JObject.Add("Auth6060102", memberShip.HasAuthorize(6060102L, 0L, AuthCheckBehavior.Return));
                    args.JObject.Add("Auth6060104", memberShip.HasAuthorize(6060104L, 0L, AuthCheckBehavior.Return));
                }
                if (args.PropName.Equals("EntityPropB"))
                {
                    args.JObject.Add("Auth6060103", memberShip.HasAuthorize(6060103L, 0L, AuthCheckBehavior.Return));
                    // Auth6060104 is set under both properties; the indexer overwrites an
                    // existing key, so one entity may pass through both branches into the
                    // same JObject.
                    args.JObject["Auth6060104"] = memberShip.HasAuthorize(6060104L, 0L, AuthCheckBehavior.Return);
                }
            };
        }

        /// <summary>
        /// 处理人员、部门、字典和是否属性
        /// </summary>
        /// <param name="ret"></param>
        /// <param name="groups"></param>
        /// <param name="dicts"></param>
        void SetProps(SysActionResult ret, List<MELVABEX.Models.Entity.Group> groups, List<DictionaryData> dicts)
        {
            // Only the UserProp case sets Handled; the other cases add a text field beside the
            // property and leave Handled as it was.
            ret.OnParseProp += (sender, args) =>
            {
                switch (args.PropName)
                {
                    case "UserProp":
                        {
                            // A null or non-User value adds nothing, but Handled is still set to
                            // true below.
                            var user = args.Val as User;
                            if (user != null)
                            {
                                // Only three user fields go out, nested under the property's own
                                // name, e.g. "UserProp": {"UserName", "FullName", "Id"}.
                                var oj = new JObject();
                                oj.Add("UserName", user.UserName);
                                oj.Add("FullName", user.FullName);
                                oj.Add("Id", user.Id);
                                args.JObject.Add(args.PropName, oj);
                            }
                            args.Handled = true;
                            break;
                        }
                    case "GroupProp":
                        {
                            var groupName = "";
                            // A null or empty value still writes GroupName, as an empty string.
                            if (args.Val != null && args.Val.ToString() != "")
                            {
                                // long.Parse throws on non-numeric text. For example, Val 12 finds
                                // the group whose Id is 12 and outputs its Name; an id with no
                                // match leaves the name empty.
                                var cid = long.Parse(args.Val.ToString());
                                var group = groups.Where(w => w.Id == cid).FirstOrDefault();
                                if (group != null)
                                    groupName = group.Name;
                            }
                            args.JObject.Add("GroupName", groupName);
                            break;
                        }
                    case "DictProp":
                        {
                            var dictText = "";
                            // This follows the GroupProp pattern, but it matches against dicts and
                            // outputs the entry's Data as DictText.
                            if (args.Val != null && args.Val.ToString() != "")
                            {
                                var cid = long.Parse(args.Val.ToString());
                                var dict = dicts.Where(w => w.Id == cid).FirstOrDefault();
                                if (dict != null)
                                    dictText = dict.Data;
                            }
                            args.JObject.Add("DictText", dictText);
                            break;
                        }
                    case "FlagProp":
                        {
                            var flagText = "";
                            if (args.Val != null && args.Val.ToString() != "")
                            {
                                // bool.Parse accepts "true" or "false" in any case and throws on
                                // other text; true becomes "TrueText".
                                var flag = bool.Parse(args.Val.ToString());
                                flagText = flag ? "TrueText" : "FalseText";
                            }
                            args.JObject.Add("FlagText", flagText);
                            break;
                        }
                }
            };
        }
	}
}
