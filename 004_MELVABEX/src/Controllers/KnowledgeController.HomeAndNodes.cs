/*
 * Serves the knowledge-base screens: it manages the category tree, the people allowed on each
 * category, and the files stored under each category. Category edits save a KnowledgeCategory and
 * then bring its single UserGroups record in line with the submitted ids, recording users, groups
 * and posts as UsersToUserGroups rows that each point at a UserPost. The picker actions build XML
 * node trees, serialize them to JSON and return them through SysActionResult. Nearly every action
 * opens its own Repository in a using block, loads the current user with curr.CurrentDbUser and
 * branches on IsInnerUser: inner users get the group tree from Tree<Group>(1, repo), and other
 * users get the people of one group. File actions use the category Type together with IsInnerUser
 * to decide whether a file may be deleted, downloaded or zipped, and they raise a
 * BusinessException when it may not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Web.Security;
using System.Web.Mvc;
using MELVABEX.Utils;
using Brivenex.QDF;
using System.Web;
using NHibernate.Linq;
using NHibernate.Transform;
using MELVABEX.Models.Entity;
using NHibernate.Criterion;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Data;
using Ionic.Zip;
using FileInfo = MELVABEX.Models.Entity.KnowledgeFileInfo;
using File = MELVABEX.Models.Entity.KnowledgeFile;
using BusinessException = MELVABEX.Models.Exceptions.MELVABEXException;
using SqlQuery = Brivenex.QDF.SqlQuery;
using GroupPost = MELVABEX.Models.Entity.GroupPostEntry;

namespace MELVABEX.Controllers
{
    public partial class KnowledgeController : BaseController
    {
        #region 知识库首页
        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// Builds the index page data in two parts. A handler writes permission flags for each
        /// property the consumer requests, and the result of IndexPropJson for the posts this user
        /// may see is added as the single data item.
        /// </summary>
        public ActionResult IndexProp()
        {
            SysActionResult ret = new SysActionResult();
            // The handler runs once for each requested property: e.PropName picks the branch,
            // e.Entity is the source row (a JObject, or a KnowledgeCategory for category rows),
            // and whatever is added to e.JObject becomes that property's value.
            ret.OnParseEntity += (s, e) =>
            {
                if (e.PropName == PropName.Posts)
                {
                    JObject entity = e.Entity as JObject;

                    // The Id comes from the entity only when the entity is a JObject; in every
                    // other case it is an empty string.
                    JObject info = new JObject(new JProperty(PropName.Id, entity != null ? entity.Value<string>(PropName.Id) : ""));
                    // The permission checks are used as plain booleans here. A flag is added only
                    // when the check passes, so a client must read a missing key as "not allowed"
                    // rather than expect an explicit false.
                    if (curr.HasAuthorize(PublicInfo.KnowledgeIndex, 0, AuthCheckBehavior.Return))
                        info.Add(new JProperty(PropName.Create, true));
                    if (curr.HasAuthorize(PublicInfo.KnowledgeManage, 0, AuthCheckBehavior.Return))
                        info.Add(new JProperty(PropName.CreateCategory, true));
                    if (curr.HasAuthorize(PublicInfo.KnowledgeManage, 0, AuthCheckBehavior.Return))
                        info.Add(new JProperty(PropName.Edit, true));
                    // Passes the configured knowledge-file setting through to the client
                    // unchanged.
                    info.Add(new JProperty(PropName.Format, Config.KnowledgeFile));

                    e.JObject.Add(new JProperty(e.PropName, info));
                }

                if (e.PropName == PropName.Posts)
                {
                    JObject entity = e.Entity as JObject;
                    KnowledgeCategory category = e.Entity as KnowledgeCategory;

                    JObject info = new JObject(
                        new JProperty(PropName.Id, category != null ? category.Id.ToString() : ""));
                    if (curr.HasAuthorize(PublicInfo.KnowledgeManage, 0, AuthCheckBehavior.Return))
                        info.Add(new JProperty(PropName.Delete, true));

                    e.JObject.Add(new JProperty(e.PropName, info));
                }
                // For group rows the Delete, Edit and Authorize flags all depend on the same
                // KnowledgeManage check, so they appear together or not at all.
                if (e.PropName == PropName.Group)
                {
                    JObject entity = e.Entity as JObject;
                    KnowledgeCategory category = e.Entity as KnowledgeCategory;

                    JObject info = new JObject(
                        new JProperty(PropName.Id, category != null ? category.Id.ToString() : ""));
                    if (curr.HasAuthorize(PublicInfo.KnowledgeManage, 0, AuthCheckBehavior.Return))
                        info.Add(new JProperty(PropName.Delete, true));
                    if (curr.HasAuthorize(PublicInfo.KnowledgeManage, 0, AuthCheckBehavior.Return))
                        info.Add(new JProperty(PropName.Edit, true));
                    if (curr.HasAuthorize(PublicInfo.KnowledgeManage, 0, AuthCheckBehavior.Return))
                        info.Add(new JProperty(PropName.Authorize, true));

                    e.JObject.Add(new JProperty(e.PropName, info));
                }
                // For Node rows the flags are added to the entity JObject itself rather than to a
                // new info object. The entity must therefore be a JObject here, or the Add call
                // throws a NullReferenceException.
                if (e.PropName == PropName.Node)
                {
                    JObject entity = e.Entity as JObject;
                    if (curr.HasAuthorize(PublicInfo.KnowledgeManage, 0, AuthCheckBehavior.Return))
                        entity.Add(PropName.Delete, true);
                    if (curr.HasAuthorize(PublicInfo.KnowledgeManage, 0, AuthCheckBehavior.Return))
                        entity.Add(PropName.Edit, true);

                    e.JObject.Add(new JProperty(e.PropName, Config.KnowledgeFile));
                }
                else if (e.PropName == PropName.Post)
                {
                    JObject entity = e.Entity as JObject;
                    // The entity must carry the numeric fields Uid, Pid and Gid. Each one is
                    // looked up as a single membership object, and the names shown in info are
                    // read from those objects.
                    User user = curr.GetMembershipObject<User>(new List<long>() { entity.Value<long>("Uid") });
                    Post post = curr.GetMembershipObject<Post>(new List<long>() { entity.Value<long>("Pid") });
                    Group group = curr.GetMembershipObject<Group>(new List<long>() { entity.Value<long>("Gid") });

                    JObject info = new JObject(new JProperty(PropName.UserName, user.FullName)
                        , new JProperty(PropName.PostName, post.Name)
                        , new JProperty(PropName.GroupName, group.Name));
                    if (curr.HasAuthorize(PublicInfo.KnowledgeManage, 0, AuthCheckBehavior.Return))
                        info.Add(new JProperty(PropName.Delete, true));

                    e.JObject.Add(new JProperty(e.PropName, info));
                }

            };
            using (IRepository repo = new Repository())
            {
                User currUser = curr.CurrentDbUser(repo);
                List<long> postIds = new List<long>();

                // Inner users leave postIds empty. For any other user, every post in the subtree
                // of each of their UserPosts is collected once. Example: the user holds posts A
                // and B, and B lies under A. Tree(A) gives A and B, Tree(B) gives B, and the
                // result is [A, B].
                if (!currUser.IsInnerUser)
                {
                    foreach (UserPost item in currUser.UserPosts)
                    {
                        foreach (long pid in curr.Tree<Post>(item.PostId, repo).Select(p => p.Id))
                        {
                            if (!postIds.Contains(pid))
                                postIds.Add(pid);
                        }
                    }
                }

                // Two predicates go to IndexPropJson with the ids: the first is true only for
                // posts that have no child Posts, and the second accepts every post.
                ret.Datas().Add(IndexPropJson(repo, postIds, (post) =>
                {
                    return post.Posts.Any() == false;
                }, (post) =>
                {
                    return true;
                }));

                return new SerializeActionResult(ret);
            }
        }

        /// <summary>
        /// Returns a picker tree serialized to JSON. Inner users get one node per group from
        /// Tree&lt;Group&gt;(1, repo). Other users get a flat list of the people in every GroupPost
        /// of a single group.
        /// </summary>
        public ActionResult GetUserGroups(string id)
        {
            using (IRepository repo = new Repository())
            {
                SysActionResult ret = new SysActionResult();
                User currUser = curr.CurrentDbUser(repo);
                Xml xml = new Xml();

                if (currUser.IsInnerUser)
                {
                    // Each group becomes a node with Id set to the group id. A group that has
                    // children is marked State "closed", so the tree shows it collapsed and can be
                    // expanded.
                    foreach (Group g in curr.Tree<Group>(1, repo))
                    {
                        string val = g.Name;
                        var node = new XElement(PropName.Node, new XAttribute(PropName.Id, g.Id), new XAttribute(PropName.Value, val));
                        if (g.Children.Any())
                            node.Add(new XAttribute(PropName.State, "closed"));

                        xml.Add(node);
                    }
                }
                else
                {
                    // By default this is the current user's own group. When id is given, it is
                    // converted with ToLong and the group is loaded with repo.Get instead.
                    Group group = currUser.Group;
                    if (string.IsNullOrEmpty(id) == false)
                        group = repo.Get<Group>(id.ToLong(repo.User.Identity)).Value;

                    foreach (GroupPost gp in group.GroupPosts)
                    {
                        // Every UserPost of every GroupPost becomes a node. A person who holds two
                        // posts in the group therefore appears twice.
                        foreach (UserPost up in gp.UserPosts)
                        {

                            string val = up.User.FullName;
                            // The node Id here is the UserPost id. GetKnowledgeUserGroups builds
                            // the same list with the user id instead.
                            var node = new XElement(PropName.Node, new XAttribute(PropName.Id, up.Id), new XAttribute(PropName.Value, val));
                            xml.Add(node);
                        }
                    }
                }

                // SerializeXNode turns the whole XML tree into one JSON string, which becomes the
                // only data item of the result.
                ret.Datas().Add(JsonConvert.SerializeXNode(xml));

                return new SerializeActionResult(ret);
            }
        }

        /// <summary>
        /// Builds the same tree shapes as GetUserGroups. In the non-inner branch, id is used
        /// directly as a group id and there is no fallback to the user's own group, so an empty or
        /// unknown id leaves no group to walk.
        /// </summary>
        public ActionResult GetSelectedUserGroups(string id)
        {
            using (IRepository repo = new Repository())
            {
                SysActionResult ret = new SysActionResult();
                User currUser = curr.CurrentDbUser(repo);
                KnowledgeCategory category = repo.Set<KnowledgeCategory>().Where(r => r.Id == id.ToLong(repo.User.Identity)).Future().FirstOrDefault();



                Xml xml = new Xml();

                if (currUser.IsInnerUser)
                {
                    foreach (Group g in curr.Tree<Group>(1, repo))
                    {
                        string val = g.Name;
                        var node = new XElement(PropName.Node, new XAttribute(PropName.Id, g.Id), new XAttribute(PropName.Value, val));
                        if (g.Children.Any())
                            node.Add(new XAttribute(PropName.State, "closed"));

                        xml.Add(node);
                    }
                }
                else
                {
                    Group group = repo.Get<Group>(id.ToLong(repo.User.Identity)).Value;

                    foreach (GroupPost gp in group.GroupPosts)
                    {
                        foreach (UserPost up in gp.UserPosts)
                        {

                            string val = up.User.FullName;
                            var node = new XElement(PropName.Node, new XAttribute(PropName.Id, up.Id), new XAttribute(PropName.Value, val));
                            xml.Add(node);
                        }
                    }
                }

                ret.Datas().Add(JsonConvert.SerializeXNode(xml));

                return new SerializeActionResult(ret);
            }
        }

        /// <summary>
        /// Returns a SuccessResult that carries no data.
        /// </summary>
        public ActionResult GetUserGroupsProp()
        {
            return new SuccessResult();
        }

        /// <summary>
        /// Works exactly like GetUserGroups, except that each person node carries the user's id
        /// rather than the UserPost id.
        /// </summary>
        public ActionResult GetKnowledgeUserGroups(string id)
        {
            using (IRepository repo = new Repository())
            {
                SysActionResult ret = new SysActionResult();
                User currUser = curr.CurrentDbUser(repo);
                Xml xml = new Xml();

                if (currUser.IsInnerUser)
                {
                    foreach (Group g in curr.Tree<Group>(1, repo))
                    {
                        string val = g.Name;
                        var node = new XElement(PropName.Node, new XAttribute(PropName.Id, g.Id), new XAttribute(PropName.Value, val));
                        if (g.Children.Any())
                            node.Add(new XAttribute(PropName.State, "closed"));

                        xml.Add(node);
                    }
                }
                else
                {
                    Group group = currUser.Group;
                    if (string.IsNullOrEmpty(id) == false)
                        group = repo.Get<Group>(id.ToLong(repo.User.Identity)).Value;

                    foreach (GroupPost gp in group.GroupPosts)
                    {
                        foreach (UserPost up in gp.UserPosts)
                        {

                            string val = up.User.FullName;
                            // Because UserId is used, a person who holds two posts in the group
                            // produces two nodes with the same Id.
                            var node = new XElement(PropName.Node, new XAttribute(PropName.Id, up.UserId), new XAttribute(PropName.Value, val));
                            xml.Add(node);
                        }
                    }
                }

                ret.Datas().Add(JsonConvert.SerializeXNode(xml));

                return new SerializeActionResult(ret);
            }
        }

        /// <summary>
        /// Loads every category and sorts it into one of two lists: top-level categories (ParentId
        /// 0) go into XParents and all the others go into XChilds. Both lists are returned as
        /// separate data items, parents first and children second.
        /// </summary>
        public ActionResult KnowledgeCategoryEdit()
        {
            using (IRepository repo = new Repository())
            {
                SysActionResult ret = new SysActionResult();
                Xml xml = new Xml();
                IList<KnowledgeCategory> categorys=repo.Set<KnowledgeCategory>().Future().ToList();
                XElement xelementParents = new XElement("XParents");
                XElement xelementChilds = new XElement("XChilds");

                foreach (KnowledgeCategory category in categorys)
                {
                    // The two conditions are exact opposites, so each category is placed in
                    // exactly one of the two lists.
                    if (category.ParentId == 0)
                    {
                        string val2 = category.Name;
                        var node2 = new XElement(PropName.Node, new XAttribute(PropName.Id, category.Id), new XAttribute(PropName.Value, val2));
                        xelementParents.Add(node2);
                    }

                    if (category.ParentId != 0)
                    {
                        string val2 = category.Name;
                        var node2 = new XElement(PropName.Node, new XAttribute(PropName.Id, category.Id), new XAttribute(PropName.Value, val2));
                        xelementChilds.Add(node2);
                    }
                }

                // The order of the two Datas entries is part of the response: index 0 holds the
                // top-level categories and index 1 holds the child categories.
                ret.Datas().Add(JsonConvert.SerializeXNode(xelementParents));
                ret.Datas().Add(JsonConvert.SerializeXNode(xelementChilds));

                return new SerializeActionResult(ret);
            }
        }

        /// <summary>
        /// Returns the ids currently linked to category id as a single string joined by Ids.Join.
        /// If id is 0 or the category has no UserGroups, no data item is added. Example: Users
        /// links UserPost 7 and Posts links a UserPost whose PostId is 3, which gives the ids 7 and
        /// 3.
        /// </summary>
        public ActionResult EditNodeProp(long id)
        {
            using (IRepository repo = new Repository())
            {
                SysActionResult ret = new SysActionResult();
                if (id != 0)
                {
                    UserGroups userGroups = repo.Set<UserGroups>().Where(r => r.KnowledgeCategory.Id == id).Future().FirstOrDefault();
                    Ids ids = new Ids();
                    if (userGroups != null)
                    {
                        if (userGroups.Users != null)
                        {
                            foreach (UsersToUserGroups u in userGroups.Users)
                            {
                                // A Users entry contributes its UserPost id.
                                ids.Add(u.UserPost.Id.ToString());
                            }
                        }
                        if (userGroups.Groups != null)
                        {
                            foreach (UsersToUserGroups u in userGroups.Groups)
                            {
                                // A Groups entry contributes the PostId of its UserPost, not a
                                // group id.
                                ids.Add(u.UserPost.PostId.ToString());
                            }
                        }
                        if (userGroups.Posts != null)
                        {
                            foreach (UsersToUserGroups u in userGroups.Posts)
                            {
                                // A Posts entry contributes its PostId only when that value is
                                // non-zero.
                                if(u.UserPost.PostId!=0)
                                    ids.Add(u.UserPost.PostId.ToString());
                            }
                        }

                        ret.Datas().Add(ids.Join());
                    }
                }

                return new SerializeActionResult(ret);
            }
        }

        /// <summary>
        /// 知识库节点增加、编辑
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ActionResult KnowledgeCategoryEdit(FormCollection fc)
        {
            // Reads every field from Request.Params; the fc parameter is not used. The action
            // updates the category or creates a new one, saves it, rebuilds the UserGroups links
            // from Ids, saves those links, and then optionally deletes the category tree named by
            // OldCategoryId.
            using (IRepository repo = new Repository())
            {
                // Ids is a single comma-separated list that mixes user, group and post ids.
                // Further down, each number in it is looked up as a user, as a group and as a
                // post.
                string ids = Request.Params[PropName.Ids];
                string id = Request.Params[PropName.Id];
                string type = Request.Params[PropName.Type];
                string usertype = Request.Params[PropName.UserType];
                string name = Request.Params[PropName.Name];
                string parentId = Request.Params[PropName.ParentId];
              
                SysActionResult ret = new SysActionResult();
                // If the Id parameter matches no category, category is null and the action takes
                // the create branch below.
                KnowledgeCategory category=repo.Set<KnowledgeCategory>().Where(t =>t.Id == id.ToLong(repo.User.Identity)).Future().FirstOrDefault();
                UserGroups userGroups = null;

                if (category != null)
                {
                    category.Name = name;
                    category.Type = type;
                    category.UserType = usertype;
                    userGroups = repo.Set<UserGroups>().Where(r => r.KnowledgeCategory.Id == category.Id).Future().FirstOrDefault();

                    if (userGroups != null)
                    {
                        // Links whose id no longer appears in the Ids text are removed one at a
                        // time with repo.Delete. The checks run against the raw Ids string.
                        List<long> deleteIds = new List<long>();

                        // For Users links, the value compared against Ids is the UserPost id.
                        foreach (UsersToUserGroups ug in userGroups.Users)
                        {
                            if (!ids.Contains(ug.UserPost.Id.ToString()))
                            {
                                repo.Delete<UsersToUserGroups>(ug.Id);
                                deleteIds.Add(ug.Id);
                            }
                        }

                        // For Groups links, the value compared is the UserPost's PostId, which
                        // matches what EditNodeProp sends back for these rows.
                        foreach (UsersToUserGroups ug in userGroups.Groups)
                        {
                            if (!ids.Contains(ug.UserPost.PostId.ToString()))
                            {
                                repo.Delete<UsersToUserGroups>(ug.Id);
                                deleteIds.Add(ug.Id);
                            }
                        }

                        // Posts links with a PostId of 0 are never compared and so are never
                        // removed here. EditNodeProp also never reports those rows.
                        foreach (UsersToUserGroups ug in userGroups.Posts)
                        {
                            if (ug.UserPost.PostId != 0)
                            {
                                if (!ids.Contains(ug.UserPost.PostId.ToString()))
                                {
                                    repo.Delete<UsersToUserGroups>(ug.Id);
                                    deleteIds.Add(ug.Id);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Only a new category gets a ParentId, taken from the request. An existing
                    // category keeps its current parent, and only its Name, Type and UserType
                    // change.
                    category = new KnowledgeCategory() { Name = name, Type = type, ParentId = parentId.ToLong(repo.User.Identity),UserType=usertype };
                }

                // The next line copies category.Id into a new UserGroups, so a new category has to
                // be saved before that value is read.
                repo.SaveOrUpdate(category);
                // An existing UserGroups record is reused; a new one is created only when the
                // category had none.
                userGroups = userGroups ?? new UserGroups() { KnowledgeCategoryId = category.Id };

                List<long> idsList = new List<long>();

                // Ids is split on commas and each value is converted with ToLong once, with
                // repeats removed. Example: "5,5,9" becomes [5, 9].
                if (string.IsNullOrEmpty(ids) == false)
                {
                    foreach (string i in ids.Split(','))
                    {
                        if (idsList.Contains(i.ToLong(repo.User.Identity)) == false)
                            idsList.Add(i.ToLong(repo.User.Identity));
                    }
                }

                // The three queries are built as futures, so they can be sent to the database
                // together. An id that exists as a user, a group and a post gets links of all
                // three kinds.
                IEnumerable<User> users = repo.Set<User>().Where(u => idsList.Contains(u.Id)).ToFuture();
                IEnumerable<Group> groups = repo.Set<Group>().Where(g => idsList.Contains(g.Id)).ToFuture();
                IEnumerable<Post> posts = repo.Set<Post>().Where(p => idsList.Contains(p.Id)).ToFuture();

                foreach (User u in users)
                {
                    if (ids.Contains(u.Id.ToString()))
                    {
                        // Takes the first UserPost of the user, and the new link goes under Users.
                        // The user must have at least one UserPost, because userPost.Id is read
                        // without a null check.
                        UserPost userPost = repo.Set<UserPost>().Where(up => up.UserId == u.Id).Future().FirstOrDefault();
                        UsersToUserGroups userUserGroups = new UsersToUserGroups() { UserPostId = userPost.Id, UserGroupsId = userGroups.Id };

                        userGroups.Users.Add(userUserGroups);
                    }
                }

                foreach (Group g in groups)
                {
                    if (ids.Contains(g.Id.ToString()))
                    {
                        // Gathers the distinct GroupPost ids of the selected group. Every UserPost
                        // belonging to those GroupPosts is then linked under Groups.
                        List<long> ulist = new List<long>();
                        foreach (GroupPost gp in g.GroupPosts)
                        {
                            if(!ulist.Contains(gp.Id))
                                ulist.Add(gp.Id);
                        }

                        IEnumerable<UserPost> userPosts = repo.Set<UserPost>().Where(up => ulist.Contains(up.GroupPostId)).ToFuture();
                        
                        foreach (var item in userPosts.ToList())
                        {
                            UsersToUserGroups userUserGroups = new UsersToUserGroups() { UserPostId = item.Id, UserGroupsId = userGroups.Id };
                            userGroups.Groups.Add(userUserGroups);
                        }
                    }
                }

                foreach (Post p in posts)
                {
                    if (ids.Contains(p.Id.ToString()))
                    {
                        // Converts the post's group, unit and id values to strings, which are
                        // passed as the three arguments of the raw Title LIKE condition on the
                        // UserPost table.
                        string dId = p.Group.ToString();
                        string uId = p.UnitId.ToString();
                        string pId = p.Id.ToString();

                        IEnumerable<UserPost> userPosts = repo.Set<UserPost>(new SqlQuery("*", "UserPost", 0, 0, new System.Collections.ArrayList() { new Condition("Title like '%'+?+'%'", dId, uId, pId) })).ToList();

                        // Each UserPost returned by the raw query is linked to this category under
                        // Posts.
                        foreach (var item in userPosts)
                        {
                            UsersToUserGroups userUserGroups = new UsersToUserGroups() { UserPostId = item.Id, UserGroupsId = userGroups.Id };
                            userGroups.Posts.Add(userUserGroups);
                        }
                    }
                }

                // Saves the UserGroups record together with the link entries added above.
                repo.SaveOrUpdate(userGroups);

                // When OldCategoryId is supplied, that category is deleted along with its
                // descendants, using Knowledge.Children to find each level.
                if (!string.IsNullOrEmpty(Request.Params["OldCategoryId"]))
                {
                    long knowledgeId = Request.Params["OldCategoryId"].ToLong(repo.User.Identity);
                    KnowledgeCategory deleteCategory = Knowledge.Category(knowledgeId, repo);
                    deleteCategory.Delete<KnowledgeCategory>(c => Knowledge.Children(c, repo), repo);
                }

                Xml();

                return new SerializeActionResult(ret);
            }
        }

        /// <summary>
        /// Builds the category edit form data. There are two sets of handlers: one fills the form
        /// from an existing category, and the other fills a blank form with a rewritten XML menu
        /// when no category matches id.
        /// </summary>
        public ActionResult KnowledgeCategoryEditProp(string id)
        {
            using (IRepository repo = new Repository())
            {
                User currUser = curr.CurrentDbUser(repo);
                SysActionResult ret = new SysActionResult();
                KnowledgeCategory category = repo.Set<KnowledgeCategory>().Where(t => t.Id == id.ToLong(repo.User.Identity)).Future().FirstOrDefault();

                if (category != null)
                {
                    // Xml() is called once, before the handler is attached, and its first data
                    // item is later emitted as the Xml property.
                    XmlActionResult xml = this.Xml();

                    ret.OnParseEntity += (s, e) =>
                    {
                        // Inside this branch category is never null, so the null checks in these
                        // handlers always take the category side.
                        if (e.PropName == PropName.KnowledgeCategory)
                        {
                            e.JObject.Add(new JProperty(e.PropName
                                , category != null ? category.Name : ""));
                        }
                        if (e.PropName == PropName.Data)
                        {
                            e.JObject.Add(new JProperty(e.PropName
                                , category != null ? category.Id.ToString() : ""));
                        }
                        if (e.PropName == PropName.Xml)
                        {
                            e.JObject.Add(new JProperty(e.PropName, xml.Datas[0]));
                        }
                        if (e.PropName == PropName.Ids)
                        {
                            JObject entity = e.Entity as JObject;

                            e.JObject.Add(new JProperty(e.PropName, entity != null ? entity.Value<string>(PropName.Id) : ""));
                        }
                        if (e.PropName == "Parent")
                        {
                            // Parent and ParentId both look up the parent category through
                            // this.Entity using category.ParentId; one returns its Name and the
                            // other its Id.
                            e.JObject.Add(new JProperty(e.PropName
                                , category != null ? this.Entity<KnowledgeCategory>(c => c.Id == category.ParentId).Name : ""));
                        }
                        if (e.PropName == "ParentId")
                        {
                            e.JObject.Add(new JProperty(e.PropName
                                , category != null ? this.Entity<KnowledgeCategory>(c => c.Id == category.ParentId).Id.ToString() : ""));
                        }
                        if (e.PropName == PropName.Type)
                        {
                            // Inner users always get Type "1". Other users get the Type stored on
                            // the category.
                            if (currUser.IsInnerUser)
                            {
                                e.JObject.Add(new JProperty(e.PropName, "1"));

                            }
                            else
                            {
                                if (category != null)
                                {
                                    e.JObject.Add(new JProperty(e.PropName, category.Type));
                                }
                                else
                                {
                                    e.JObject.Add(new JProperty(e.PropName,""));
                                }
                            }
                        }
                        if (e.PropName == PropName.UserType)
                        {
                            if (category != null)
                            {
                                // A UserType of "self" maps to "1", and any other value maps to
                                // "2". Example: a stored "group" is sent as "2".
                                e.JObject.Add(new JProperty(e.PropName, category.UserType=="self"? "1" : "2"));
                            }
                            else
                            {
                                e.JObject.Add(new JProperty(e.PropName, ""));
                            }
                            
                        }
                        if (e.PropName == PropName.UserOrPost)
                        {
                            // The value is true when the category has no children and false
                            // otherwise. Example: a category with 3 children gets false.
                            e.JObject.Add(new JProperty(e.PropName,(category==null?true:Knowledge.Children(category, repo).Count>0?false:true)));
                        }                       
                        if (e.PropName == "Confirm")
                        {
                            e.JObject.Add(new JProperty(e.PropName, "确认父节点"));
                        }
                        if (e.PropName == "CategoryType")
                        {
                            // CategoryType is true only when UserType is "self".
                            e.JObject.Add(new JProperty(e.PropName, category.UserType == "self" ? true : false));
                        }
                        if (e.PropName == "CategorySubType")
                        {
                            // CategorySubType is true for "self" categories. For any other
                            // UserType it is true only when Type is "subordinate".
                            if (category.UserType == "self")
                            {
                                e.JObject.Add(new JProperty(e.PropName, true));
                            }
                            else
                                e.JObject.Add(new JProperty(e.PropName, category.Type == "subordinate" ? true : false));
                        }
                    };

                    return new ParseActionResult(ret);
                }
                else
                {
                    // The new-category branch: most properties are emitted as empty strings so the
                    // form starts blank.
                    ret.OnParseEntity += (s, e) =>
                    {
                        if (e.PropName == PropName.KnowledgeCategory)
                        {
                            e.JObject.Add(new JProperty(e.PropName, ""));
                        }
                        if (e.PropName == PropName.Xml)
                        {
                            // The entity here must be a SerializeActionResult. Its second data
                            // item is a JSON string whose Xml property holds JSON text, and that
                            // text is converted back into an XDocument.
                            var json = JsonConvert.DeserializeXNode(JObject.Parse((e.Entity as SerializeActionResult).Datas[1] as string).Value<string>(PropName.Xml));
                            int count = 0;
                            
                            string pname = "";

                            // The root is walked as a JSON array. count numbers the nested objects
                            // in order: the second object's first value is kept as pname, and on
                            // the third object a Parent property is added when pname equals one of
                            // two fixed labels, after which count restarts at 0. If count passes 5
                            // it is also reset, so the three-object pattern can start again.
                            JArray xArray = JArray.Parse(json.Root.ToString());

                            foreach (JObject item in xArray.Children())
                            {

                                foreach (JObject item2 in item.PropertyValues()[0])
                                {
                                    count++;

                                    if (count == 2)
                                        pname = item2.PropertyValues()[0].ToString();

                                    if (count == 3)
                                    {
                                        if (pname == "新建知识类型")
                                        {
                                            item2.Add(new JProperty("Parent", "确认新建知识类型"));
                                            count = 0;
                                        }
                                        else if (pname == "权限设置")
                                        {
                                            item2.Add(new JProperty("Parent", "确认权限设置"));
                                            count = 0;
                                        }
                                    }
                                    else if (count > 5)
                                        count = 0;

                                }

                            }
                            // Line breaks in the XML text become the two-character sequences \r\n
                            // before the text is parsed again and emitted under Parents.
                            string val = json.ToString().Replace("\r\n", "\\r\\n");

                            e.JObject.Add(new JProperty("Parents", JsonConvert.SerializeXNode(XDocument.Parse(val))));
                        }
                        if (e.PropName == PropName.Ids)
                        {
                            JObject entity = e.Entity as JObject;

                            e.JObject.Add(new JProperty(e.PropName, entity != null ? entity.Value<string>(PropName.Id) : ""));
                        }
                        if (e.PropName == "Parent")
                        {
                            e.JObject.Add(new JProperty(e.PropName, ""));
                        }
                        if (e.PropName == "ParentId")
                        {
                            e.JObject.Add(new JProperty(e.PropName, ""));
                        }
                        if (e.PropName == PropName.Type)
                        {
                            if (currUser.IsInnerUser)
                            {
                                e.JObject.Add(new JProperty(e.PropName, "1"));

                            }
                            else
                            {   

                                e.JObject.Add(new JProperty(e.PropName,""));

                            }
                        }
                        if (e.PropName == "Confirm")
                        {
                            // The new-category form gets a different fixed Confirm label from the
                            // edit form.
                            e.JObject.Add(new JProperty(e.PropName, "下级知识类型"));
                        }
                    };

                    return new ParseActionResult(ret);
                }
            }
        }

        /// <summary>
        /// Returns the category's Type in Message. When no category matches id, Message is left
        /// unset.
        /// </summary>
        public ActionResult IsSubordinate(string id)
        {
            using (IRepository repo = new Repository())
            {
                User currUser = curr.CurrentDbUser(repo);
                SysActionResult ret = new SysActionResult();
                KnowledgeCategory category = repo.Set<KnowledgeCategory>().Where(t => t.Id == id.ToLong(repo.User.Identity)).Future().FirstOrDefault();

                if (category != null)
                {
                    ret.Message = category.Type;
                }

                return new SerializeActionResult(ret);
            }
        }

        #endregion

        #region 知识内容对象 2014-06-27

        //文件上传
        public ActionResult UploadFiles()
        {
            // Each posted file is saved through FileInfo.Save into the Config.KnowledgeFile
            // location. The response describes only the file posted under the form key equal to
            // PropName.Id; if no file uses that key, an empty JObject is returned.
            using (IRepository repo = new Repository())
            {
                User currUser = curr.CurrentDbUser(repo);
                List<FileInfo> fis = new List<FileInfo>();
                JObject extInfo = new JObject();

                foreach (var file in Request.Files.AllKeys)
                {

                    FileReadStream stream = Request.Files[file].GetStream();
                    FileInfo fi =
                        FileInfo.Save(stream.FileName, stream.FileStream, Config.KnowledgeFile, repo.User.Identity);

                    // The category of the saved file decides ReadOnly: it is false for inner users
                    // or when the category Type is USER, and true in every other case.
                    KnowledgeCategory category = Knowledge.Category(fi.CategoryId, repo);

                    if (file == PropName.Id)
                    {
                        extInfo = new JObject(
                            new JProperty(PropName.Id, fi.Id),
                            new JProperty(PropName.Name, fi.OriginalName),
                            new JProperty(PropName.FormattedSize, fi.FormattedSize),
                            new JProperty(PropName.ReadOnly, currUser.IsInnerUser || category.Type == KnowledgeCategory.USER ? false : true));
                    }

                    fis.Add(fi);
                }

                // The follow-up Filters.Upload.Save call for each saved file runs through
                // Task.Immediate. It opens its own Repository from the callback's Identity instead
                // of reusing repo.
                Task task = new Task();
                task.Immediate(cr =>
                {
                    using (IRepository cRepo = new Repository(cr.Identity))
                    {
                        foreach (var file in fis)
                        {
                            Filters.Upload.Save(file, Config.KnowledgeFile,EntityStatus.Normal, cRepo);
                        }
                    }
                });

                return new JsonActionResult(extInfo);
            }

        }

        //文件删除
        public ActionResult DeleteFile(long id)
        {
            // The id must exist, because fileInfos[0] is read without a count check. Users who are
            // not inner users cannot delete files in a SUBORDINATE category; for them a
            // BusinessException is thrown before anything is removed.
            using (IRepository repo = new Repository())
            {
                User currUser = curr.CurrentDbUser(repo);

                List<FileInfo> fileInfos = this.Set<FileInfo>(f => f.Id == id);

                KnowledgeCategory category = Knowledge.Category(fileInfos[0].CategoryId, repo);

                if (!currUser.IsInnerUser && category.Type == KnowledgeCategory.SUBORDINATE)
                    throw new BusinessException("下属部门的文件只能查看！");

                // Any error from removing the stored file is swallowed, so the database record is
                // still deleted afterwards.
                try
                {
                    FileInfo.Delete(fileInfos[0], Config.KnowledgeFile);
                }
                catch { }

                this.Delete<FileInfo>(f => f.Id == id);

                return new ParseActionResult();
            }
        }

        //读取知识内容对象
        public ActionResult GetKnowledgeIndex(string domid, string parentId, string creator, string content)
        {
            // All filtering happens inside the Xml property handler, so the query runs only when
            // that property is produced during parsing.
            using (IRepository repo = new Repository())
            {
                SysActionResult ret = new SysActionResult();
                ret.OnParseEntity += (s, e) =>
                {
                    if (e.PropName == PropName.Xml)
                    {
                        Xml xml = new Xml();
                        Brivenex.QDF.ISearcher<FileInfo> searcher = repo.Set<FileInfo>().BeginSearch();

                        // SwitchButton "Yes" keeps only files whose Status is Good, and "No" keeps
                        // all other files. Any other value, or none at all, adds no status filter.
                        if (!string.IsNullOrEmpty(Request.Params["SwitchButton"]))
                        {
                            if ((Request.Params["SwitchButton"]) == "Yes")
                            {
                                searcher.Where(h => h.Status == EntityStatus.Good);
                            }
                            if ((Request.Params["SwitchButton"]) == "No")
                            {
                                searcher.Where(h => h.Status != EntityStatus.Good);
                            }
                        }

                        // Creator is split on spaces and one Contains condition is added for each
                        // word. The literal text "undefined" is treated as if the parameter were
                        // absent.
                        if (!string.IsNullOrEmpty(creator) && creator != "undefined")
                        {
                            string[] keys = creator.Split(' ');
                            foreach (string item in keys)
                                searcher.Where(r => r.Creator.Contains(item));
                        }

                        // The content words are matched in the same way, against OriginalName.
                        if (!string.IsNullOrEmpty(content) && content != "undefined")
                        {
                            string[] keys = content.Split(' ');
                            foreach (string item in keys)
                                searcher.Where(r => r.OriginalName.Contains(item));
                        }

                        // StartDate and EndDate count as missing when they are empty, "null" or
                        // "undefined". With both present, UploadTime must lie between them
                        // inclusive; with only one present, a single bound is applied.
                        // DateTime.Parse throws if a present value is not a valid date.
                        if (!string.IsNullOrEmpty(Request.Params["StartDate"]) && Request.Params["StartDate"] != "null" && Request.Params["StartDate"] != "undefined" && Request.Params["StartDate"] != "")
                        {
                            if (string.IsNullOrEmpty(Request.Params["EndDate"]) || Request.Params["EndDate"] == "null" || Request.Params["EndDate"] == "undefined" || Request.Params["EndDate"] == "")
                            {
                                searcher.Where(f => f.UploadTime >= DateTime.Parse(Request.Params["StartDate"]));
                            }
                            else
                            {
                                searcher.Where(f => f.UploadTime >= DateTime.Parse(Request.Params["StartDate"]) && f.UploadTime <= DateTime.Parse(Request.Params["EndDate"]));
                            }
                        }
                        else
                        {
                            if (!(string.IsNullOrEmpty(Request.Params["EndDate"]) || Request.Params["EndDate"] == "null" || Request.Params["EndDate"] == "undefined" || Request.Params["EndDate"] == ""))
                            {
                                searcher.Where(f => f.UploadTime <= DateTime.Parse(Request.Params["EndDate"]));
                            }
                        }

                        long lpid = -1;
                        IEnumerable<FileInfo> fileInfos;

                        // When parentId is not a valid long, it is replaced by domid converted
                        // through ToLong, so domid acts as the fallback category.
                        if (long.TryParse(parentId, out lpid) == false)
                        {
                            parentId = domid.ToLong(repo.User.Identity).ToString();
                        }

                        // A non-empty User parameter is read as a comma-separated list of creator
                        // names. When it is present, the category filter is skipped entirely.
                        if (!string.IsNullOrEmpty(Request.Params["User"]))
                        {
                            string userParam = Request.Params["User"];
                            string[] strArray = userParam.Split(',');
                            searcher.Where(r => strArray.Contains(r.Creator));
                        }
                        else if (!string.IsNullOrEmpty(parentId))
                        {
                            searcher.Where(r => r.KnowledgeCategory == repo.Id<KnowledgeCategory>(parentId.ToLong(repo.User.Identity)));
                        }

                        // The sort comes from the query string: "desc" (in any letter case) sorts
                        // descending by sortName, and any other non-empty order sorts ascending.
                        // With no order given, the list is sorted by OriginalName ascending.
                        string sortOrder = Request.QueryString[PropName.SortOrder];
                        string sortName = Request.QueryString[PropName.SortName];
                        if (string.IsNullOrEmpty(sortOrder) == false)
                        {
                            if (string.Compare(sortOrder, "desc", StringComparison.InvariantCultureIgnoreCase) == 0)
                                searcher.Sorter.OrderByDescending(sortName);
                            else
                                searcher.Sorter.OrderBy(sortName);
                        }
                        else
                        {
                            searcher.Sorter.OrderBy("OriginalName");
                        }

                        fileInfos = repo.Set<FileInfo>(searcher).Future();

                        // Each file becomes one node. Its Id is GlobalFileInfo, its Domclass comes
                        // from the file name, and its Value is HTML spans for the icon, the
                        // checker status, the creator and the recommend icon built from Status.
                        foreach (var item in fileInfos)
                        {
                            xml.Add(
                                new XElement(PropName.Node,
                                    new XAttribute(PropName.Id, item.GlobalFileInfo(repo.User.Identity)),
                                    new XAttribute(PropName.Domclass, item.OriginalName.GetFileClassName()),
                                    new XAttribute(
                                        PropName.Value,
                                        string.Format("<span path='assets/icons/{0}.png'></span><span class='checker-status'></span><span>{1}</span><span>{2}</span>",
                                        item.OriginalName.GetImageName(),
                                        item.Creator,
                                        item.OriginalName.GetRecommendIcon(item.Status))
                                    )));
                        }

                        e.JObject.Add(new JProperty(PropName.Xml, JsonConvert.SerializeXNode(xml)));
                    }
                };

                return new ParseActionResult(ret);
            }
        }

        //核查文件对象
        public ActionResult SelectedFileInfo(string ids)
        {
            // Searches file names by space-separated words, skipping empty pieces. Empty or
            // "undefined" ids return an empty ParseActionResult, no matches return an empty XML
            // tree, and matches return nodes like those of GetKnowledgeIndex.
            using (IRepository repo = new Repository())
            {
                ISearcher<FileInfo> searcher = repo.Set<FileInfo>().BeginSearch();

                if (string.IsNullOrEmpty(ids) == false && ids != "undefined")
                {
                    string[] splits = ids.Split(' ');
                    foreach (string split in splits)
                    {
                        if (string.IsNullOrEmpty(split) == false)
                            searcher.Where(f => f.OriginalName.Contains(split));
                    }

                    var fileInfos = repo.Set<FileInfo>(searcher).Future().ToList();

                    // The query has already been run by ToList, so the parse lambda below only
                    // formats rows that are already loaded.
                    if (fileInfos.Count() != 0)
                    {
                        return new ParseActionResult(q =>
                        {
                            Xml xml = new Xml();
                            foreach (var fi in fileInfos)
                            {
                                // Same node layout as GetKnowledgeIndex, except that the value has
                                // two empty spans where that listing has its checker-status span.
                                xml.Add(new XElement(PropName.Node, new XAttribute(PropName.Id, fi.GlobalFileInfo(repo.User.Identity)),
                                                       new XAttribute(PropName.Domclass, fi.OriginalName.GetFileClassName()),
                                                       new XAttribute(PropName.Value,
                                                           string.Format("<span path='assets/icons/{0}.png'></span><span></span><span></span><span>{1}</span><span>{2}</span>",
                                                           fi.OriginalName.GetImageName(),
                                                           fi.Creator,
                                                           fi.OriginalName.GetRecommendIcon(fi.Status)))
                                                   ));
                            }
                            q.JObject.Add(new JProperty(PropName.Xml,
                                                                JsonConvert.SerializeXNode(xml)));
                        });
                    }
                    else
                    {
                        return new ParseActionResult(q =>
                        {
                            Xml xml = new Xml();
                            q.JObject.Add(new JProperty(PropName.Xml,
                                                                JsonConvert.SerializeXNode(xml)));
                        });
                    }
                }

                return new ParseActionResult();
            }
        }

        //查看文件访问记录
        public ActionResult KnowledgeFileGetProp(long id)
        {
            // Fills the file detail view one property at a time. The file is reloaded by id in
            // each handler branch that needs it.
            using (IRepository repo = new Repository())
            {
                SysActionResult ret = new SysActionResult();
                ret.OnParseEntity += (s, e) =>
                {
                    if (e.PropName == PropName.FileInfo)
                    {
                        var fileinfo = repo.Id<FileInfo>(id);
                        if (fileinfo == null) fileinfo.Throw(repo.User.Identity);
                        e.JObject.Add(new JProperty(e.PropName,
                                            fileinfo != null ? fileinfo.OriginalName : ""));
                    }
                    else if (e.PropName == "fileInfo")
                    {
                        var fileinfo = repo.Id<FileInfo>(id);
                        if (fileinfo == null) fileinfo.Throw(repo.User.Identity);

                        // Knowledge(fileinfo) returns an array, and only its first element is
                        // emitted under fileInfo.
                        JArray ja = this.Knowledge(fileinfo);

                        e.JObject.Add(new JProperty(e.PropName,
                                        ja[0]));
                    }
                    else if (e.PropName == PropName.Views)
                    {
                        // Views and Comments are emitted as lookup URLs built from
                        // Config.VirtualPath plus the file id.
                        e.JObject.Add(new JProperty(e.PropName,
                                                Config.VirtualPath + "KnowledgeFile/htmlLookup?id=" + id));
                    }
                    else if (e.PropName == PropName.ExpertName)
                    {
                        JObject jo = e.Entity as JObject;

                        // ExpertName is copied from the entity when present and non-empty;
                        // otherwise an empty string is written so the key always exists.
                        if (jo[PropName.ExpertName] != null && jo[PropName.ExpertName].ToString() != "")
                        {
                            e.JObject.Add(new JProperty(e.PropName,
                                                jo[PropName.ExpertName].ToString()));
                        }
                        else
                        { 
                            e.JObject.Add(new JProperty(e.PropName,""));
                        }
                    }
                    else if (e.PropName == PropName.Comments)
                    {

                        e.JObject.Add(new JProperty(e.PropName,
                                                Config.VirtualPath + "KnowledgeFile/commentLookup?id=" + id));
                    }

                };

                return new ParseActionResult(ret);
            }
        }

        //下载之前核查
        public ActionResult Check(long id)
        {
            // Applies the same rule as Download, but without reading the file or changing any
            // counter: users who are not inner users are refused for SUBORDINATE categories, and
            // everyone else gets an empty success result.
            using (IRepository repo = new Repository())
            {
                User currUser = curr.CurrentDbUser(repo);

                List<FileInfo> fileInfos = this.Set<FileInfo>(f => f.Id == id);

                KnowledgeCategory category = Knowledge.Category(fileInfos[0].CategoryId, repo);

                if (category.Type == KnowledgeCategory.SUBORDINATE && !currUser.IsInnerUser)
                    throw new BusinessException("下属部门的文件只可以查看和预览，没有下载权限！");

                return new SerializeActionResult();
            }
        }

        //文件下载
        public ActionResult Download(long id, bool read)
        {
            using (IRepository repo = new Repository())
            {
                User currUser = curr.CurrentDbUser(repo);

                // fileInfos[0] assumes the id exists. The permission check comes before the access
                // counter is incremented, so a refused request leaves AccessCount unchanged.
                List<FileInfo> fileInfos = this.Set<FileInfo>(f => f.Id == id);

                KnowledgeCategory category = Knowledge.Category(fileInfos[0].CategoryId, repo);

                if (category.Type == KnowledgeCategory.SUBORDINATE && !currUser.IsInnerUser)
                    throw new BusinessException("下属部门的文件只可以查看和预览，没有下载权限！");

                //更新FileInfo表中记录数目
                fileInfos[0].AccessCount += 1;
                // The AccessCount increment is saved before the file result is built. The read
                // flag is passed through to FileActionResult unchanged.
                this.SaveChange<FileInfo>();

                return new FileActionResult(Config.KnowledgeFile, fileInfos[0].GlobalFileInfo(repo.User.Identity), read);
            }
        }

        //批量下载压缩包
        public ActionResult ZipDownload()
        {
            // Id and ClassType are parallel comma-separated lists. A ClassType entry of "1" adds
            // directories named after the file, and any other value adds the stored file. Example:
            // Id "4,9" with ClassType "0,1" adds file 4 as a file and 9 as directories.
            using (IRepository repo = new Repository())
            {
                User currUser = curr.CurrentDbUser(repo);
                string fileNames = Request.Params[PropName.FileName];
                string ids = Request.Params[PropName.Id];
                string classType = Request.Params["ClassType"];
                string path = Config.KnowledgeFile;

                using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                {
                    using (ZipFile zip = new ZipFile())
                    {
                        // 防止中文乱码
                        zip.AlternateEncoding = System.Text.Encoding.UTF8;
                        // With AsNecessary, UTF-8 is applied only to entry names that need it,
                        // which keeps Chinese names readable inside the archive.
                        zip.AlternateEncodingUsage = ZipOption.AsNecessary;

                        // ClassType must contain at least as many entries as Id, because ss[i] is
                        // read for every index of str.
                        string[] ss = classType.Split(',');
                        string[] str = ids.Split(',');  
                        
                        for (int i = 0; i < str.Length; i++)
                        {
                            // As Download: the files of a subordinate department's category are only viewed.
                            if (Knowledge.Category(repo.Id<FileInfo>(str[i].ToLong(repo.User.Identity)).CategoryId, repo)?.Type == KnowledgeCategory.SUBORDINATE && !currUser.IsInnerUser)
                                throw new BusinessException("下属部门的文件只可以查看和预览，没有下载权限！");
                            if (ss[i] == "1")
                            {
                                // The directory name is the original name up to its first dot.
                                // Example: "report.v2.docx" gives "report".
                                string direName = repo.Id<FileInfo>(str[i].ToLong(repo.User.Identity)).OriginalName.Split('.')[0];
                                zip.AddDirectory(path + direName + "/", "");
                                zip.AddDirectory(path + direName + "/" + ".txt", "");
                                continue;
                            }
                            // Any other entry adds the physical file at Server.MapPath of the
                            // storage path plus the stored Name, placed at the root of the
                            // archive.
                            System.IO.FileInfo fileToDownload = new System.IO.FileInfo(Server.MapPath(path + repo.Id<FileInfo>(str[i].ToLong(repo.User.Identity)).Name));
                            zip.AddFile(fileToDownload.FullName, "");
                        }
                        // Every listed file has AccessCount increased by one. The ids are matched
                        // by comparing each file Id converted to a string.
                        repo.Set<FileInfo>().Where(f => str.Contains(f.Id.ToString())).ForEach(f => { f.AccessCount += 1; });

                        // The archive is written to the memory stream, and its bytes are returned
                        // as an octet-stream download named by the URL-encoded FileName parameter.
                        zip.Save(ms);

                        return File(ms.ToArray(), "application/octet-stream", HttpUtility.UrlEncode(fileNames.ToString(), System.Text.Encoding.UTF8));
                    }
                }
            }
        }

        /// <summary>
        /// Keeps one download counter row per file: an existing row is incremented, and a missing
        /// one is created with Count 1. SingleOrDefault throws if more than one row exists for the
        /// same file.
        /// </summary>
        public void AddToFileInfoDownload(FileInfo fileInfo)
        {
            using (IRepository repo = new Repository())
            {
                FileInfoDownload fileInfoDownload = repo.Set<FileInfoDownload>().Where(f => f.FileInfoId == fileInfo.Id).Future().SingleOrDefault();

                if (fileInfoDownload != null)
                {
                    fileInfoDownload.Count += 1;
                    repo.SaveOrUpdate<FileInfoDownload>(fileInfoDownload);
                }
                else
                {
                    fileInfoDownload = new FileInfoDownload() { FileInfo = fileInfo, Count = 1 };
                    repo.SaveOrUpdate<FileInfoDownload>(fileInfoDownload);
                }
            }
        }

        #endregion

        #region 知识库节点权限

        /// <summary>
        /// Builds the permission picker. str is the comma-separated list of checked ids. When init
        /// is the literal "undefined", the ids already linked to category parentId are first merged
        /// into str, and the tree is then marked against it.
        /// </summary>
        public ActionResult AllPostListEdit(string parentId, string str, string noCheckOption, string init)
        {
            using (IRepository repo = new Repository())
            {
                SysActionResult ret = new SysActionResult();
                User currUser = curr.CurrentDbUser(repo);
                Xml xml = new Xml();

                List<UserGroups> selectUserGroups = repo.Set<UserGroups>().Where(ug => ug.KnowledgeCategory.Id == parentId.ToLong(repo.User.Identity)).Future().ToList();

                if (string.IsNullOrEmpty(init) == false && init == "undefined")
                {
                    // Only the first UserGroups record of the category is read. Each id is
                    // appended only when it is not already in the list. Example: str "" with a
                    // Users link to UserPost 7 becomes "7", and a Groups link with GroupPostId 3
                    // then makes it "7,3".
                    if (selectUserGroups.Count != 0)
                    {
                        if (selectUserGroups[0].Users != null)
                        {
                            foreach (UsersToUserGroups utug in selectUserGroups[0].Users)
                            {
                                if (str.Split(',').Contains(utug.UserPost.Id.ToString()) == false)
                                    str = (str == string.Empty) ? utug.UserPost.Id.ToString() : (str + "," + utug.UserPost.Id);
                            }
                        }
                        if (selectUserGroups[0].Groups != null)
                        {
                            foreach (UsersToUserGroups utug in selectUserGroups[0].Groups)
                            {
                                // Groups links contribute the GroupPostId of their UserPost, which
                                // matches the ids given to GroupPost nodes in the non-inner tree.
                                if (str.Split(',').Contains(utug.UserPost.GroupPostId.ToString()) == false)
                                    str = (str == string.Empty) ? utug.UserPost.GroupPostId.ToString() : (str + "," + utug.UserPost.GroupPostId);
                            }
                        }
                        if (selectUserGroups[0].Posts != null)
                        {
                            foreach (UsersToUserGroups utug in selectUserGroups[0].Posts)
                            {
                                // Posts links contribute a non-zero PostId, and only when neither
                                // that PostId nor the UserPost id is already listed.
                                if (str.Split(',').Contains(utug.UserPost.Id.ToString()) == false)
                                {
                                    if (!string.IsNullOrEmpty(utug.UserPost.PostId.ToString()) && utug.UserPost.PostId != 0)
                                    {
                                        if (str.Split(',').Contains(utug.UserPost.PostId.ToString()) == false)
                                        {
                                            str = (str == string.Empty) ? utug.UserPost.PostId.ToString() : (str + "," + utug.UserPost.PostId);
                                        }
                                    }
                                }

                            }
                        }
                    }
                }

                if (currUser.IsInnerUser)
                {
                    foreach (Group g in curr.Tree<Group>(1, repo))
                    {
                        string val = g.Name;
                        // For inner users a group is checked when its id appears in the split
                        // list. noCheckOption "noCheckOption" switches the nodes to IS_RADIO and
                        // turns off the preselected state.
                        bool isChecked = str.Split(',').Contains(g.Id.ToString());
                        var node = new XElement(PropName.Node, new XAttribute(PropName.Id, g.Id), new XAttribute(PropName.Value, val), new XAttribute("DOM_CLASS", noCheckOption == "noCheckOption" ? "IS_RADIO" : ""));
                        // The node was just built with no child Node elements, so whenever the
                        // selected state does not apply the State value is an empty string.
                        node.Add(new XAttribute(PropName.State, isChecked && noCheckOption != "noCheckOption" ? "opened;selected" : node.Elements(PropName.Node).Count() <= 0 ? "" : "closed"));

                        xml.Add(node);
                    }
                }
                else
                {
                    // Users who are not inner users get their own group as a two-level tree: one
                    // node per GroupPost, with that GroupPost's UserPost nodes nested inside it.
                    Group group = currUser.Group;

                    foreach (GroupPost gp in group.GroupPosts)
                    {
                        string valg = gp.Name;
                        bool isCheckedg = str.Contains(gp.Id.ToString());
                        var noded = new XElement(PropName.Node, new XAttribute(PropName.Id, gp.Id), new XAttribute(PropName.Value, valg));
                        noded.Add(new XAttribute(PropName.State, isCheckedg ? "closed;selected" : ""));

                        foreach (UserPost up in gp.UserPosts)
                        {

                            string val = up.User.FullName;
                            bool isChecked = str.Contains(up.Id.ToString());
                            var node = new XElement(PropName.Node, new XAttribute(PropName.Id, up.Id), new XAttribute(PropName.Value, val));
                            node.Add(new XAttribute(PropName.State, isChecked ? "#opened;selected" : ""));

                            noded.Add(node);
                        }
                        xml.Add(noded);
                    }
                }

                // The whole tree is serialized into the single data item, in the same way as the
                // other pickers.
                ret.Datas().Add(JsonConvert.SerializeXNode(xml));

                return new SerializeActionResult(ret);
            }
        }

        /// <summary>
        /// Returns Code "-1" when the category has children and "0" when it has none, so callers
        /// can test this before asking for a delete.
        /// </summary>
        public ActionResult ValidCategory(string Id)
        {
            using (IRepository repo = new Repository())
            {
                SysActionResult ret = new SysActionResult();
                KnowledgeCategory category = repo.Set<KnowledgeCategory>().Where(t => t.Id == Id.ToLong(repo.User.Identity)).Future().SingleOrDefault();

                if (Knowledge.Children(category, repo).Count > 0)
                    ret.Code = "-1";
                else
                    ret.Code = "0";

                return new SerializeActionResult(ret);
            }
        }

        /// <summary>
        /// 知识库节点删除
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ActionResult KnowledgeCategoryDelete(string id)
        {
            // Deletes one category and everything attached to it, in order: its link rows and
            // UserGroups first, then its file data and FileInfo rows, and finally the category
            // itself. When no category matches id, nothing is changed and an empty result is
            // returned.
            using (IRepository repo = new Repository())
            {
                SysActionResult ret = new SysActionResult();
                KnowledgeCategory category = repo.Set<KnowledgeCategory>().Where(t => t.Id == id.ToLong(repo.User.Identity)).Future().SingleOrDefault();

                if (category != null)
                {
                    UserGroups userGroups = repo.Set<UserGroups>().Where(r => r.KnowledgeCategory.Id == category.Id).Future().FirstOrDefault();
                    if (userGroups != null)
                    {
                        // All link ids from Users, Groups and Posts are collected and deleted in
                        // one call, before the UserGroups record that holds them.
                        List<long> deleteIds = new List<long>();

                        foreach (UsersToUserGroups ug in userGroups.Users)
                        {
                            deleteIds.Add(ug.Id);
                        }

                        foreach (UsersToUserGroups ug in userGroups.Groups)
                        {
                            deleteIds.Add(ug.Id);
                        }

                        foreach (UsersToUserGroups ug in userGroups.Posts)
                        {
                            deleteIds.Add(ug.Id);
                        }

                        repo.Delete<UsersToUserGroups>(deleteIds);
                        repo.Delete<UserGroups>(userGroups.Id);
                    }

                    // 删除知识库文件与之关联的数据
                    var fileInfos = repo.Set<FileInfo>(i => i.CategoryId == category.Id, 0, null);
                    // FileInfo ids are collected while the matching File rows of each entry are
                    // deleted, and then all the FileInfo rows are removed together before the
                    // category row.
                    List<long> deleteFileInfoIds = new List<long>();

                    foreach (FileInfo fi in fileInfos)
                    {
                        deleteFileInfoIds.Add(fi.Id);
                        var files = repo.Set<File>(f => f.Id == fi.CategoryId && f.Name.Equals(fi.Name));
                        repo.Delete<File>(files);
                    }
                    repo.Delete<FileInfo>(deleteFileInfoIds);

                    // Only this category is deleted here. Its child categories are not touched.
                    repo.Delete<KnowledgeCategory>(category.Id);

                    Xml();
                }

                return new SerializeActionResult(ret);
            }
        }

        #endregion
    }
}
