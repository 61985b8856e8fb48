/*
 * Turns properties of a knowledge list row into display text. OnParseProp receives a property name
 * and raw value through ParsePropEventArgs. For id-bearing and type properties, it adds a
 * companion name field to the row's JObject, looking names up in the context's users, groups,
 * categorys, posts and dicts collections. Small scope classes carry the value or the
 * comma-separated id string into the predicates given to Where, and static selector delegates map
 * matched entities to names, joined with "<sep>" when there are several.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    public partial class KnowledgeController : BaseController
    {
        private sealed partial class KnowledgeListContext
        {
            /// <summary>
            /// Name projections for the Select calls. Each is built from a static method below the
            /// first time its case runs, then reused by every context instance because the fields
            /// are static.
            /// </summary>
            private static Func<User, string> userNameSelector;
            private static Func<Group, string> groupNameSelector;
            private static Func<Post, string> postNameSelector;
            private static Func<Group, string> groupNameOfIdsSelector;
            private static Func<Post, string> postNameOfIdsSelector;
            /// <summary>
            /// Handles one property per call, and names not listed fall through the switch, leaving
            /// the row unchanged. Every case except FlagField adds its name field even when the
            /// value is null or empty, using an empty string, so the row keeps the same keys for
            /// those properties.
            /// </summary>
            public void OnParseProp(object sender, ParsePropEventArgs args)
            {
                // Captures this context and the event args so the Match predicates can compare
                // each entity's Id against args.Val.
                PropValueScope by = new PropValueScope();
                by.listContext = this;
                by.args = args;

                switch (args.PropName)
                {
                    // Only marks the event handled, and only for a non-empty value; no name field
                    // is added for this property.
                    case "FlagField":
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            args.Handled = true;
                        }
                        break;

                    case "UserIdField":
                    {
                        string userName = "";
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            // Matching is by string form, so a Val of "7" or a boxed 7 both match
                            // a user whose Id prints as "7". FirstOrDefault keeps the first match
                            // in collection order, and no match leaves the name empty.
                            User user = users.Where(by.MatchesUser).FirstOrDefault();
                            if (user != null)
                            {
                                userName = user.Name;
                            }
                        }
                        args.JObject.Add("UserNameField", userName);
                        break;
                    }

                    case "GroupIdField":
                    {
                        string groupName = "";
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            // Same string-form Id match as for users, run against the groups
                            // collection.
                            Group group = groups.Where(by.MatchesGroup).FirstOrDefault();
                            if (group != null)
                            {
                                groupName = group.Name;
                            }
                        }
                        args.JObject.Add("GroupNameField", groupName);
                        break;
                    }

                    case "CategoryIdField":
                    {
                        string categoryName = "";
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            // Same string-form Id match, run against the categorys collection.
                            KnowledgeCategory category = categorys.Where(by.MatchesCategory).FirstOrDefault();
                            if (category != null)
                            {
                                categoryName = category.Name;
                            }
                        }
                        args.JObject.Add("CategoryNameField", categoryName);
                        break;
                    }

                    case "TypeField":
                    {
                        string typeName = "";
                        // The as cast gives null for a non-string Val such as a boxed number, so
                        // that value matches no case and yields an empty TypeNameField. Any string
                        // outside the four listed values also yields an empty name.
                        switch (args.Val as string)
                        {
                            case "TypeValue1":
                                typeName = "TypeText1";
                                break;
                            case "TypeValue2":
                                typeName = "TypeText2";
                                break;
                            case "TypeValue3":
                                typeName = "TypeText3";
                                break;
                            case "TypeValue4":
                                typeName = "TypeText4";
                                break;
                        }
                        args.JObject.Add("TypeNameField", typeName);
                        break;
                    }

                    case "UserIdsField":
                    {
                        string names = "";
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            // Holds the raw id list. Each predicate splits it on commas and
                            // compares exact text with no trimming, so "3,4" matches Ids 3 and 4,
                            // but "3, 4" matches only 3.
                            ReceiverIdsScope q = new ReceiverIdsScope();
                            q.valueScope = by;
                            q.listContext = this;
                            q.ids = args.Val.ToString();

                            if (userNameSelector == null)
                            {
                                userNameSelector = SelectUserName;
                            }
                            // Names come out in the users collection's order, not the order of the
                            // ids. An id repeated in the list still gives one name per matching
                            // user.
                            List<string> userNames = users.Where(q.UserInIds).Select(userNameSelector).ToList();
                            // Users take precedence: if any user matches, groups and posts are not
                            // searched. For example, ids "5" yields only user 5's name even when a
                            // group 5 exists. Only an empty user result falls through to groups,
                            // and then to posts.
                            if (userNames != null && userNames.Count() > 0)
                            {
                                // With two matches named A and B, the result is "A<sep>B"; a
                                // single match gives just its name.
                                names = string.Join("<sep>", userNames);
                            }
                            else
                            {
                                if (groupNameSelector == null)
                                {
                                    groupNameSelector = SelectGroupName;
                                }
                                List<string> groupNames = groups.Where(q.GroupInIds).Select(groupNameSelector).ToList();
                                if (groupNames != null && groupNames.Count() > 0)
                                {
                                    names = string.Join("<sep>", groupNames);
                                }
                                else
                                {
                                    if (postNameSelector == null)
                                    {
                                        postNameSelector = SelectPostName;
                                    }
                                    // Posts are the last fallback; with no match here,
                                    // ReceiverNamesField stays empty.
                                    List<string> postNames = posts.Where(q.PostInIds).Select(postNameSelector).ToList();
                                    if (postNames != null && postNames.Count() > 0)
                                    {
                                        names = string.Join("<sep>", postNames);
                                    }
                                }
                            }
                        }
                        args.JObject.Add("ReceiverNamesField", names);
                        break;
                    }

                    case "GroupIdsField":
                    {
                        string groupNames = "";
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            // Same comma-split, exact-text matching as the receivers case, but
                            // only against groups, with no fallback to other collections.
                            GroupIdsScope t = new GroupIdsScope();
                            t.valueScope = by;
                            t.listContext = this;
                            t.ids = args.Val.ToString();

                            if (groupNameOfIdsSelector == null)
                            {
                                groupNameOfIdsSelector = SelectGroupNameOfIds;
                            }
                            // string.Join over an empty list yields an empty string, so ids that
                            // match no group give the same output as an empty value.
                            List<string> names = groups.Where(t.GroupInIds).Select(groupNameOfIdsSelector).ToList();
                            if (names != null)
                            {
                                groupNames = string.Join("<sep>", names);
                            }
                        }
                        args.JObject.Add("GroupNamesField", groupNames);
                        break;
                    }

                    case "PostIdsField":
                    {
                        string postNames = "";
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            // Same matching as the groups case, run against posts only.
                            PostIdsScope w = new PostIdsScope();
                            w.valueScope = by;
                            w.listContext = this;
                            w.ids = args.Val.ToString();

                            if (postNameOfIdsSelector == null)
                            {
                                postNameOfIdsSelector = SelectPostNameOfIds;
                            }
                            List<string> names = posts.Where(w.PostInIds).Select(postNameOfIdsSelector).ToList();
                            if (names != null)
                            {
                                postNames = string.Join("<sep>", names);
                            }
                        }
                        args.JObject.Add("PostNamesField", postNames);
                        break;
                    }

                    case "DictIdsField":
                    {
                        string dictNames = "";
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            string ids = args.Val.ToString();
                            // Each dictionary entry whose Id text appears in the comma-split list
                            // has its name appended, followed by "<sep>". The result is built in
                            // dicts order, so "1,2" with names X and Y gives "X<sep>Y<sep>" before
                            // the trim below.
                            foreach (Category dict in dicts)
                            {
                                if (ids.Split(',').Contains(dict.Id.ToString()))
                                {
                                    dictNames = dictNames + dict.Name + "<sep>";
                                }
                            }
                            dictNames = dictNames.TrimEnd(',');
                        }
                        args.JObject.Add("DictNamesField", dictNames);
                        break;
                    }
                }
            }

            /// <summary>
            /// Static projections that the cached selector delegates above are built from; each
            /// reads Name from its entity.
            /// </summary>
            private static string SelectUserName(User u)
            {
                return u.Name;
            }

            private static string SelectGroupName(Group g)
            {
                return g.Name;
            }

            private static string SelectPostName(Post p)
            {
                return p.Name;
            }

            private static string SelectGroupNameOfIds(Group u)
            {
                return u.Name;
            }

            private static string SelectPostNameOfIds(Post u)
            {
                return u.Name;
            }
        }
        /// <summary>What OnParseProp's lookups capture: the context and the property's value.</summary>
        private sealed class PropValueScope
        {
            public KnowledgeListContext listContext;
            public ParsePropEventArgs args;

            /// <summary>
            /// OnParseProp only passes these predicates to Where after checking that args.Val is
            /// non-null and non-empty, and they rely on that because they call ToString on it.
            /// </summary>
            public bool MatchesUser(User u) { return u.Id.ToString() == args.Val.ToString(); }
            public bool MatchesGroup(Group g) { return g.Id.ToString() == args.Val.ToString(); }
            public bool MatchesCategory(KnowledgeCategory c) { return c.Id.ToString() == args.Val.ToString(); }
        }

        /// <summary>The receivers' lookup: the ids, separated by commas, that users, groups or posts are matched on.</summary>
        private sealed class ReceiverIdsScope
        {
            public PropValueScope valueScope;
            public KnowledgeListContext listContext;
            public string ids;

            /// <summary>
            /// Splits ids again on every call, so ids must be set before the predicate reaches
            /// Where. Empty entries, such as one from a trailing comma, can only match an Id whose
            /// text is empty.
            /// </summary>
            public bool UserInIds(User u) { return ids.Split(',').Contains(u.Id.ToString()); }
            public bool GroupInIds(Group g) { return ids.Split(',').Contains(g.Id.ToString()); }
            public bool PostInIds(Post p) { return ids.Split(',').Contains(p.Id.ToString()); }
        }

        /// <summary>The groups' lookup by comma-separated ids.</summary>
        private sealed class GroupIdsScope
        {
            public PropValueScope valueScope;
            public KnowledgeListContext listContext;
            public string ids;

            /// <summary>
            /// Same exact-text membership test as ReceiverIdsScope.GroupInIds, on this scope's own
            /// ids.
            /// </summary>
            public bool GroupInIds(Group g) { return ids.Split(',').Contains(g.Id.ToString()); }
        }

        /// <summary>The posts' lookup by comma-separated ids.</summary>
        private sealed class PostIdsScope
        {
            public PropValueScope valueScope;
            public KnowledgeListContext listContext;
            public string ids;

            /// <summary>
            /// Same exact-text membership test as ReceiverIdsScope.PostInIds, on this scope's own
            /// ids.
            /// </summary>
            public bool PostInIds(Post p) { return ids.Split(',').Contains(p.Id.ToString()); }
        }
    }
}
