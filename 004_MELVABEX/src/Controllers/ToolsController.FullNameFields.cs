/*
 * Registers handlers on a SysActionResult's OnParseProp event. Whenever a property named .byids or
 * .byid is parsed, the handler adds a .fullname entry to the event's JObject, holding the full
 * names of the users whose IDs the value carries. Names are looked up only in the users list
 * passed in. FillParseAttribute passes marker values, and single values that are not numbers,
 * through unchanged. FillMailToParseAttribute resolves IDs only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json;
using Common.Logging;
using Newtonsoft.Json.Linq;
using MELVABEX.Utility;
using System.Net.Mail;

namespace MELVABEX.Controllers
{
    public partial class ToolsController : BaseController
    {
        /// <summary>
        /// A value containing this text anywhere is copied into .fullname as it stands instead of
        /// being read as IDs.
        /// </summary>
        private const string LiteralNameMarker = "<raw-marker>";

        private void FillParseAttribute(SysActionResult ret, List<User> users)
        {
            ret.OnParseProp += delegate(object sender, ParsePropEventArgs args)
            {
                if (args.PropName.Equals(".byids"))
                {
                    string fullNames = "";
                    if (args.Val != null && args.Val.ToString() != "")
                    {
                        List<string> lsitStr = new List<string>();
                        string[] strArr;

                        if (args.Val.ToString().IndexOf(LiteralNameMarker) != -1)
                        {
                            fullNames = args.Val.ToString();
                        }
                        else if (users != null)
                        {
                            // Tokens must equal the ID text exactly: in "3; 7" the second token is
                            // " 7", which matches no user.
                            strArr = args.Val.ToString().Split(new char[] { ';' });
                            foreach (User user in users)
                            {
                                if (Array.IndexOf(strArr, user.Id.ToString()) > -1)
                                {
                                    lsitStr.Add(user.FullName);
                                }
                            }
                            // Names follow the order of the users list, not of the value: with
                            // users 7 then 3 and the value "3;7", user 7's name comes first.
                            fullNames = string.Join("; ", lsitStr);
                        }
                    }
                    // The entry is added even for a null or empty value, and then holds an empty
                    // string.
                    args.JObject.Add(".fullname", (Newtonsoft.Json.Linq.JToken)fullNames);
                }
                else if(args.PropName.Equals(".byid"))
                {
                    User model;
                    string fullName = "";
                    long _uid;

                    if (args.Val != null && args.Val.ToString() != "")
                    {
                        if (args.Val.ToString().IndexOf(LiteralNameMarker) != -1)
                        {
                            fullName = args.Val.ToString();
                        }
                        else if (!long.TryParse(args.Val.ToString(), out _uid))
                        {
                            // A single value that is not a whole number is taken to be a name
                            // already and shown unchanged.
                            fullName = args.Val.ToString();
                        }
                        else
                        {
                            model = users.Where(m => m.Id.Equals(_uid)).FirstOrDefault();
                            // An ID with no matching user gives an empty name rather than the ID.
                            fullName = model == null ? (string)((JToken)"") : (string)model.FullName;
                        }
                    }
                    args.JObject.Add(".fullname", (Newtonsoft.Json.Linq.JToken)fullName);
                }
            };
        }

        private void FillMailToParseAttribute(SysActionResult ret, List<User> users)
        {
            ret.OnParseProp += delegate(object sender, ParsePropEventArgs args)
            {
                if (args.PropName.Equals(".byids"))
                {
                    string fullNames = "";
                    if (args.Val != null && args.Val.ToString() != "")
                    {
                        // The value is split on semicolons and each user whose ID is one of the
                        // tokens is listed, in the order of the users list.
                        string[] ids = args.Val.ToString().Split(new char[] { ';' });
                        List<string> names = new List<string>();
                        foreach (User user in users)
                        {
                            long id = user.Id;
                            if (Array.IndexOf(ids, id.ToString()) > -1)
                            {
                                names.Add(user.FullName);
                            }
                        }
                        fullNames = string.Join("; ", names);
                    }
                    args.JObject.Add(".fullname", (Newtonsoft.Json.Linq.JToken)fullNames);
                }
                else if (args.PropName.Equals(".byid"))
                {
                    string fullName = "";
                    long _uid;

                    // Null, empty and non-numeric values all leave .fullname empty, and no marker
                    // check is done in this method.
                    if (args.Val != null && args.Val.ToString() != ""
                        && long.TryParse(args.Val.ToString(), out _uid))
                    {
                        // Only the first user with this ID is used.
                        User mailFrom = users.Where(m => m.Id.Equals(_uid)).FirstOrDefault();
                        if (mailFrom != null)
                        {
                            fullName = mailFrom.FullName;
                        }
                    }
                    args.JObject.Add(".fullname", (Newtonsoft.Json.Linq.JToken)fullName);
                }
            };
        }
    }
}
