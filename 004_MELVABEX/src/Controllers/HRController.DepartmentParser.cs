/*
 * Turns one named department property into one string entry. ParseDepartmentProp has an
 * event-handler signature and takes the property name and raw value from its ParsePropEventArgs.
 * It picks a case by that name and adds the resolved text under a fixed key to args.JObject. Five
 * cases resolve the value to a user's Name from users, six resolve it to a dictionary entry's Data
 * from dicts, and one resolves a list of ids to several user names joined into one string. The
 * users and dicts fields must be filled before the handler runs, and each call builds a fresh
 * ValueIdMatch that carries this scope and the arguments to the lookup predicates.
 */
using System.Collections.Generic;
using System.Linq;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    public partial class HRController
    {
        private sealed partial class DepartmentParseScope
        {
            // The lists the handler looks names up in, captured from the host that fills them.
            public List<User> users;
            /// <summary>
            /// Only the six dictionary cases read this list, and only when the value is non-empty,
            /// so a null list makes Where throw only in that situation.
            /// </summary>
            public List<DictionaryData> dicts;

            /// <summary>
            /// Adds at most one key per call, and only for property names that match a case; the
            /// case keys differ, so one call never writes two entries.
            /// </summary>
            public void ParseDepartmentProp(object sender, ParsePropEventArgs args)
            {
                // The lookup predicates (IsValueUser1 through IsValueData6, and IsListedUser via
                // EmployeeIdMatch) read this shared state, so outer and args must be set before any of them is passed to Where.
                var state = new ValueIdMatch();
                state.outer = this;
                state.args = args;

                // An explicit cast, so a PropName that is not a string throws here rather than
                // falling to the null check.
                var propName = (string)args.PropName;
                // A missing name returns before any lookup and leaves args.JObject unchanged.
                if (propName == null)
                    return;

                // A name that matches none of the cases falls out of the switch without adding
                // anything.
                switch (propName)
                {
                    case "行政岗位":
                        {
                            // Starts as empty text so the key is still written when the value is
                            // absent or nothing matches.
                            string name = "";
                            // Both null and a value whose ToString gives empty text count as
                            // absent. For example, a Val of "" skips the lookup and yields ""
                            // under the key.
                            if (args.Val != null && args.Val.ToString() != "")
                            {
                                // Where keeps the list's order, so if several users satisfy the
                                // predicate, the earliest one in users wins and later ones are
                                // ignored.
                                var user = users.Where(state.IsValueUser1).FirstOrDefault();
                                if (user != null)
                                    name = (string)user.Name;
                            }
                            // Runs on every path through this case, so downstream readers can
                            // expect this key whenever the property name matched.
                            args.JObject.Add("str_293694", name);
                            break;
                        }
                    case "发展规划中心":
                        {
                            string name = "";
                            if (args.Val != null && args.Val.ToString() != "")
                            {
                                // Same pattern as the first case, with its own predicate and
                                // output key.
                                var user = users.Where(state.IsValueUser2).FirstOrDefault();
                                if (user != null)
                                    name = (string)user.Name;
                            }
                            args.JObject.Add("str_295128", name);
                            break;
                        }
                    case "财务处":
                        {
                            string name = "";
                            if (args.Val != null && args.Val.ToString() != "")
                            {
                                var user = users.Where(state.IsValueUser3).FirstOrDefault();
                                if (user != null)
                                    name = (string)user.Name;
                            }
                            args.JObject.Add("str_295186", name);
                            break;
                        }
                    case "宣传部":
                        {
                            string name = "";
                            if (args.Val != null && args.Val.ToString() != "")
                            {
                                var user = users.Where(state.IsValueUser4).FirstOrDefault();
                                if (user != null)
                                    name = (string)user.Name;
                            }
                            args.JObject.Add("str_295242", name);
                            break;
                        }
                    case "统战部":
                        {
                            string name = "";
                            if (args.Val != null && args.Val.ToString() != "")
                            {
                                var user = users.Where(state.IsValueUser5).FirstOrDefault();
                                if (user != null)
                                    name = (string)user.Name;
                            }
                            args.JObject.Add("str_294364", name);
                            break;
                        }
                    // From here on the lookups go to dicts and output the entry's Data rather than
                    // a user's Name; an entry found with a null Data gives null, not empty text.
                    case "学生工作处":
                        {
                            string text = "";
                            if (args.Val != null && args.Val.ToString() != "")
                            {
                                // FirstOrDefault returns the first matching entry in dicts order,
                                // or null when there is none, which leaves text empty.
                                var dictionary = dicts.Where(state.IsValueData1).FirstOrDefault();
                                if (dictionary != null)
                                    text = (string)dictionary.Data;
                            }
                            // As in the user cases, the key is added whether or not a matching
                            // entry was found.
                            args.JObject.Add("str_294402", text);
                            break;
                        }
                    case "科学技术处":
                        {
                            string text = "";
                            if (args.Val != null && args.Val.ToString() != "")
                            {
                                var dictionary = dicts.Where(state.IsValueData2).FirstOrDefault();
                                if (dictionary != null)
                                    text = (string)dictionary.Data;
                            }
                            args.JObject.Add("str_37876", text);
                            break;
                        }
                    case "教务处":
                        {
                            string text = "";
                            if (args.Val != null && args.Val.ToString() != "")
                            {
                                var dictionary = dicts.Where(state.IsValueData3).FirstOrDefault();
                                if (dictionary != null)
                                    text = (string)dictionary.Data;
                            }
                            args.JObject.Add("str_294430", text);
                            break;
                        }
                    case "人事处":
                        {
                            string text = "";
                            if (args.Val != null && args.Val.ToString() != "")
                            {
                                var dictionary = dicts.Where(state.IsValueData4).FirstOrDefault();
                                if (dictionary != null)
                                    text = (string)dictionary.Data;
                            }
                            args.JObject.Add("str_294454", text);
                            break;
                        }
                    case "研究生工作处(学位办)":
                        {
                            string text = "";
                            if (args.Val != null && args.Val.ToString() != "")
                            {
                                var dictionary = dicts.Where(state.IsValueData5).FirstOrDefault();
                                if (dictionary != null)
                                    text = (string)dictionary.Data;
                            }
                            args.JObject.Add("str_294484", text);
                            break;
                        }
                    case "计划财务处":
                        {
                            string text = "";
                            if (args.Val != null && args.Val.ToString() != "")
                            {
                                var dictionary = dicts.Where(state.IsValueData6).FirstOrDefault();
                                if (dictionary != null)
                                    text = (string)dictionary.Data;
                            }
                            args.JObject.Add("str_294514", text);
                            break;
                        }
                    case "后勤工作处":
                        {
                            // Stays empty when the value is absent, so the key below is still
                            // written with empty text.
                            string names = "";
                            if (args.Val != null && args.Val.ToString() != "")
                            {
                                // The id list is joined into one string on EmployeeIdMatch, so the predicate
                                // reads a flattened form of the ids rather than the list itself.
                                var idFilter = new EmployeeIdMatch();
                                // The filter keeps a reference to the shared state and to this
                                // scope as well as the flattened ids.
                                idFilter.scope = state;
                                idFilter.outer = this;
                                // The as cast gives null when Val is not a List<long>, and
                                // string.Join then throws for the null list.
                                idFilter.eIds = string.Join<long>("str_2114", args.Val as List<long>);
                                // Names come out in the order the users appear in users, not in
                                // the order of the ids. For example, ids [7, 3] with user 3 listed
                                // before user 7 give user 3's name first.
                                List<string> userNames = users.Where(idFilter.IsListedUser).Select(GetUserName).ToList();
                                // When no user matches, ToList returns an empty list, and
                                // string.Join over it gives empty text.
                                if (userNames != null)
                                    names = string.Join("str_2114", userNames);
                            }
                            // Only this case can hold several names in one value, joined with the
                            // same separator used to flatten the ids.
                            args.JObject.Add("str_294554", names);
                            break;
                        }
                }
            }

            /// <summary>
            /// Used as the Select projection above. The explicit cast means a Name that is not a
            /// string throws during ToList.
            /// </summary>
            private static string GetUserName(User u)
            {
                return (string)u.Name;
            }
        }
    }
}
