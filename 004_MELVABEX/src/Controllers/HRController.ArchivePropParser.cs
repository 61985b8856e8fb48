/*
 * Handles a property-parse event for employee archive records and adds readable fields to the JSON
 * object being built. The property name selects a case. A user becomes a nested object. A contract
 * code becomes its text. An archive, post or group id becomes the matching name, looked up in the
 * three lists the parser holds. Those lists must be assigned before any id case runs. An id with
 * no match, or a null or empty value, yields an empty name.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;
using Group = MELVABEX.Models.Entity.Group;

namespace MELVABEX.Controllers
{
    public partial class HRController : BaseController
    {
        private sealed partial class ArchivePropParser
        {
            // The lists the parser looks names up in, captured from the archive output that fills them.
            public System.Collections.Generic.List<Post> posts;
            public System.Collections.Generic.List<Group> groups;
            public System.Collections.Generic.List<EmployeeArchive> archives;

            /// <summary>
            /// The JIT will not inline this method, so it keeps its own stack frame.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void OnParseProp(object sender, ParsePropEventArgs args)
            {
                // All locals are declared up front, and each case uses only its own.
                User user = null;
                JObject jobj = null;
                string contractText = null;

                EmployeeArchive ea = null;
                string archiveName = "";
                Post post = null;
                string postName = null;
                string deptName = null;
                Group g = null;
                string groupName = null;
                string subGroupName = null;
                string key = args.PropName;

                switch (key)
                {
                    // A user becomes a nested object under the same property name instead of a
                    // flat companion field.
                    case SysConfigKeys.ARRA_USER:
                        user = args.Val as User;
                        if (user != null)
                        {
                            jobj = new JObject();
                            // UserName, FullName and Id go under the three keys exactly as named,
                            // whatever the key names suggest.
                            jobj.Add(SysConfigKeys.ARRA_CTIPHONE, user.UserName);

                            jobj.Add(SysConfigKeys.ARRA_CTIPHONEEXT, user.FullName);

                            jobj.Add(SysConfigKeys.ARRA_USERID, user.Id);

                            // JObject.Add throws if this key is already present on the object.
                            args.JObject.Add(args.PropName, jobj);
                        }

                        // Only this case sets Handled. It does so even when Val is not a User, so
                        // a missing or wrong-typed user adds nothing at all. The other cases leave
                        // Handled as it was.
                        args.Handled = true;
                        break;
                    case SysConfigKeys.ARRA_HIRE_CONTRACT:
                        contractText = "";
                        // A null value and an empty string both fall through with an empty
                        // contract text.
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            // A code matching none of the three constants leaves the text empty
                            // rather than failing.
                            switch (args.Val.ToString())
                            {
                                case SysConfigKeys.ARRA_HIRE_CONTRACT_CODE1:
                                    contractText = SysConfigKeys.ARRA_HIRE_CONTRACT_TEXT1;
                                    break;
                                case SysConfigKeys.ARRA_HIRE_CONTRACT_CODE2:
                                    contractText = SysConfigKeys.ARRA_HIRE_CONTRACT_TEXT2;
                                    break;
                                case SysConfigKeys.ARRA_HIRE_CONTRACT_CODE3:
                                    contractText = SysConfigKeys.ARRA_HIRE_CONTRACT_TEXT3;
                                    break;
                            }
                        }

                        // The text field is always added, even when empty.
                        args.JObject.Add(SysConfigKeys.ARRA_HIRE_CONTRACT_TEXT, contractText);
                        break;
                    case SysConfigKeys.ARRA_EMPLOYEE_LIST:
                        archiveName = "";
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            // The value is parsed inside the lambda, once per archive compared.
                            // With an empty archives list, a non-numeric value never reaches
                            // long.Parse and yields an empty name instead of an exception. For
                            // example, a value of "12" returns the first archive whose Id is 12.
                            ea = archives.Where(w => w.Id == long.Parse(args.Val.ToString())).FirstOrDefault();

                            if (ea != null)
                            {
                                archiveName = ea.Name;
                            }
                        }

                        args.JObject.Add(SysConfigKeys.ARRA_EMPLOYEE_NAME, archiveName);
                        break;
                    case SysConfigKeys.ARRA_DEPTID:
                        deptName = "";
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            // Here the id is parsed once before the lookup. A non-numeric value
                            // throws FormatException, and an out-of-range one throws
                            // OverflowException, even if posts is empty.
                            long pid = long.Parse(args.Val.ToString());

                            // The department id is searched for in the posts list, the same list
                            // the post-id case uses.
                            post = posts.Where(w => w.Id == pid).FirstOrDefault();

                            if (post != null)
                            {
                                deptName = post.Name;
                            }
                        }

                        args.JObject.Add(SysConfigKeys.ARRA_DEPTNAME, deptName);
                        break;
                    case SysConfigKeys.ARRA_POSTID:
                        postName = "";
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            long pid = long.Parse(args.Val.ToString());

                            // FirstOrDefault takes the first match, so a duplicate Id in posts
                            // resolves to its earliest entry.
                            post = posts.Where(w => w.Id == pid).FirstOrDefault();

                            if (post != null)
                            {
                                postName = post.Name;
                            }
                        }

                        args.JObject.Add(SysConfigKeys.ARRA_POSTNAME, postName);
                        break;
                    case SysConfigKeys.ARRA_GROUPID:
                        groupName = "";
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            long gid = long.Parse(args.Val.ToString());

                            // Group and subgroup ids are both resolved against the single groups
                            // list.
                            g = groups.Where(w => w.Id == gid).FirstOrDefault();

                            if (g != null)
                            {
                                groupName = g.Name;
                            }
                        }

                        args.JObject.Add(SysConfigKeys.ARRA_GROUPNAME, groupName);
                        break;
                    case SysConfigKeys.ARRA_SUBGROUPID:
                        subGroupName = "";
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            long gid = long.Parse(args.Val.ToString());

                            g = groups.Where(w => w.Id == gid).FirstOrDefault();

                            if (g != null)
                            {
                                subGroupName = g.Name;
                            }
                        }

                        // As in the other id cases, the name field is added under its own key
                        // beside the id, with an empty string when no group matches.
                        args.JObject.Add(SysConfigKeys.ARRA_SUBGROUPNAME, subGroupName);
                        break;
                }

            }
        }
    }
}
