/*
 * Serializes customer data to JSON and builds customer tree nodes. CustomerPropParser handles
 * per-property events: it nests a small user object and adds readable names next to id fields,
 * looking them up in lists it holds. CustomerTreeBuilder and ContactNodeBuilder create TreeItem
 * nodes for category and contact entries, and PropValueMatcher supplies id-matching predicates
 * against an event's value.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace MELVABEX.Controllers
{
    public partial class CustomerController : BaseController
    {
        private sealed partial class CustomerPropParser
        {
            /// <summary>
            /// Only the User case sets Handled; the other cases just add an extra name field to
            /// args.JObject.
            /// </summary>
            public void ParseProp(object sender, ParsePropEventArgs args)
            {
                string propName = args.PropName;
                switch (propName)
                {
                    // Exposes only Id, UserName and FullName; a null or non-User value adds
                    // nothing.
                    case "User":
                        User user = args.Val as User;
                        if (user != null)
                        {
                            JObject userObject = new JObject();
                            userObject.Add("Id", user.Id);
                            userObject.Add("UserName", user.UserName);
                            userObject.Add("FullName", user.FullName);
                            args.JObject.Add(args.PropName, userObject);
                            args.Handled = true;
                        }
                        break;
                    case "MemberGradeId":
                        // Defaults to an empty string, so MemberGradeName is present even when the
                        // value is null or no grade matches.
                        string gradeName = "";
                        if (args.Val != null)
                        {
                            MemberGrade grade = gradelist.Find(g => g.Id.Equals(args.Val));
                            if (grade != null)
                            {
                                gradeName = grade.Title;
                            }
                        }
                        args.JObject.Add("MemberGradeName", gradeName);
                        break;
                    case "DictionaryDataId":
                        string dictName = "";
                        if (args.Val != null)
                        {
                            DictionaryData dict = dicts.Find(g => g.Id.Equals(args.Val));
                            if (dict != null)
                            {
                                dictName = dict.Data;
                            }
                        }
                        args.JObject.Add("DictionaryDataName", dictName);
                        break;
                    case "UserId":
                        // FirstOrDefault yields null when no user matches, so UserFullName can be
                        // null, unlike the empty-string defaults above.
                        args.JObject.Add("UserFullName", users.Where(m => m.Id.Equals(args.Val)).Select(m => m.FullName).FirstOrDefault());
                        break;
                    case "ProvinceId":
                    case "CityId":
                    case "CountyId":
                    case "AreaId":
                        string areaName = areas.Where(m => m.Id.Equals(args.Val)).Select(m => m.Data).FirstOrDefault();
                        // Derives the key by stripping "Id", for example "CityId" becomes
                        // "CityName"; Replace removes every "Id" occurrence.
                        args.JObject.Add(propName.Replace("Id", "") + "Name", areaName);
                        break;
                    // Unlisted properties add nothing.
                    default:
                        return;
                }
            }
        }

        private sealed class CustomerTreeBuilder
        {
            public List<long> cids;
            public long cid;
            public List<Customer> pageData;
            public long did;
            public List<DictionaryData> dicts;
            public List<TreeItem<long, string, long?, string>> list;
            public long? pid;
            public string customerName;

            /// <summary>
            /// Adds a category node only if the id is in dicts and at least one customer in
            /// pageData has that SuperiorCategoryId.
            /// </summary>
            public void AddCategoryNode(long id)
            {
                DictionaryData dict = dicts.Find(d => d.Id == id);
                if (dict == null)
                {
                    return;
                }
                if (!pageData.Exists(d => d.SuperiorCategoryId == id))
                {
                    return;
                }
                // Also stores 0 as the pid field, which stays as a side effect after the call.
                pid = 0L;
                // Inserted at index 0, so each category added this way goes ahead of nodes already
                // in list.
                list.Insert(0, new TreeItem<long, string, long?, string>(dict.Id, dict.Data, pid, "category"));
            }
        }

        private sealed class ContactNodeBuilder
        {
            public CustomerTreeBuilder parent;
            public Customer cu;

            /// <summary>
            /// cu must be set before this is called; it becomes the parent id of each contact node.
            /// </summary>
            public TreeItem<long, string, long?, string> ToTreeItem(Contacts m)
            {
                return new TreeItem<long, string, long?, string>(m.Id, m.Name, cu.Id, "contacts");
            }
        }

        private sealed partial class PropValueMatcher
        {
            public ParsePropEventArgs args;

            /// <summary>
            /// Both predicates read args, so args must be assigned before they are used.
            /// </summary>
            public bool MatchCustomer(Customer cc)
            {
                return cc.Id.Equals(args.Val);
            }

            public bool MatchUser(User u)
            {
                return u.Id.Equals(args.Val);
            }
        }
    }
}
