/*
 * Adds readable display fields to a JSON object while an employee record is serialized one
 * property at a time. Each call receives one property name and its value. For a few known names,
 * it adds a companion field whose text is looked up by id in lists held on the controller. Those
 * lists must be loaded before serialization starts. Empty values and unmatched ids produce an
 * empty string rather than leaving the field out.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 人力资源
    /// </summary>
    public partial class HRController : BaseController
    {
        /// <summary>
        /// Lookup lists read by the switch cases below. Each is searched linearly by Id on every
        /// call.
        /// </summary>
        private System.Collections.Generic.List<Group> groups;
        private System.Collections.Generic.List<DictionaryData> dicts;
        private System.Collections.Generic.List<EmployeeArchive> archives;
        private System.Collections.Generic.List<User> users;
        /// <summary>
        /// Property names not listed in the switch fall to default and add nothing.
        /// </summary>
        private void ParseEmployeeFieldProp(object sender, ParsePropEventArgs args)
        {

            string pName = args.PropName;
            JObject item;
            switch (pName)
            {
                case "user":
                    {
                        // The User is written as a nested object with login name, full name and
                        // id, stored under the original property name.
                        User user = args.Val as User;
                        if (user != null)
                        {
                            item = new JObject();
                            item.Add("userName", user.UserName);
                            item.Add("user_name", user.FullName);
                            item.Add("user_id", user.Id);
                            args.JObject.Add(args.PropName, item);
                        }
                        // Handled is set even when the value is null or not a User, in which case
                        // no user field is written at all.
                        args.Handled = true;
                    }
                    break;
                case "group_id":
                    {
                        string name_c = "";
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            // long.Parse throws on a non-numeric value such as "abc"; only null
                            // and empty strings are filtered out above.
                            long cid_c = long.Parse(args.Val.ToString());
                            Group mygroup_c = groups.Where(w => w.Id == cid_c).FirstOrDefault();
                            if (mygroup_c != null)
                            {
                                name_c = mygroup_c.Name;
                            }
                        }
                        // The name goes under its own key, group_name. JObject.Add throws if that
                        // key already exists on the object.
                        args.JObject.Add("group_name", name_c);
                    }
                    break;
                case "is_mobilize":
                    {
                        string v = "";
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            // Only the exact strings "1" and "0" map to yes and no. Any other
                            // non-empty value, such as "2" or "true", gets the unknown label.
                            if (args.Val.ToString() == "1")
                                v = "是";
                            else if (args.Val.ToString() == "0")
                                v = "否";
                            else
                                v = "未知";
                        }
                        args.JObject.Add("is_mobilize_name", v);
                    }
                    break;
                case "education":
                    {
                        string a = "";
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            long cid = long.Parse(args.Val.ToString());
                            DictionaryData dict = dicts.Where(w => w.Id == cid).FirstOrDefault();
                            if (dict != null)
                            {
                                a = dict.Data;
                            }
                        }
                        args.JObject.Add("education_name", a);
                    }
                    break;
                case "archive_id":
                    {
                        string archiveName = "";
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            // The value is parsed inside the filter, once per archive examined, so
                            // a non-numeric value throws only when archives is non-empty.
                            EmployeeArchive archive = archives.Where(w => w.Id == long.Parse(args.Val.ToString())).FirstOrDefault();
                            if (archive != null)
                            {
                                archiveName = archive.Name;
                            }
                        }
                        args.JObject.Add("archive_name", archiveName);
                    }
                    break;
                case "create_id":
                    {
                        string createName = "";
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            // The creator's full name is used here, not the login name.
                            User create = users.Where(w => w.Id == long.Parse(args.Val.ToString())).FirstOrDefault();
                            if (create != null)
                            {
                                createName = create.FullName;
                            }
                        }
                        args.JObject.Add("create_name", createName);
                    }
                    break;
                default:
                    break;
            }
                    
        }
    }
}
