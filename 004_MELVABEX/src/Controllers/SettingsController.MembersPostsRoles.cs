/*
 * Serves the settings screens for members, posts and roles. Each action gets its service from
 * WebContextManager and runs its work as a delegate inside ServiceView or ServiceReturn. Read
 * actions turn entities into JSON through SysActionResult, whose OnParseEntity and OnParseProp
 * callbacks drop, rewrite or add fields. Write actions fill a new entity from the request with
 * ParseEntity and pass it to the service. Post ids are handled as numbers: their remainder modulo
 * 10000 is checked against fixed bounds and rewritten by getNewId and getPrevId, and a post is
 * moved by saving it under the new id and then removing the old id by token.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Web;
using System.Web.UI;
using System.Web.Mvc;
using System.Web.WebPages;
using System.IO;

using Spring.Context.Support;

using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;

using Brivenex.QDF.IDAL;
using NHibernate;
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Group = MELVABEX.Models.Entity.Group;

namespace MELVABEX.Controllers
{
    public partial class SettingsController : BaseController
    {
//start of others_method
        [HttpGet]
        [AcceptVerbs(HttpVerbs.Get)]
        public ActionResult Members(MemberQuery m, int? page, int? rows, string sort, string order) {
            return ServiceView(delegate() {
                // The real-member list is loaded once and used in two ways: it is attached to the
                // query for SelectMembers, and the OnParseProp callback below uses it to turn Post
                // and Supervisor ids into full names.
                IMemberService mService = WebContextManager.GetService<IMemberService>();
                List<User> emptemp = mService.SelectRealMembers();
                m.emptemp = emptemp;
                var r = mService.SelectMembers(m, page, rows, sort, order);
                var ret = new SysActionResult();
                // Every Group met while representing a row has its AddBy cleared before
                // serialization, so the adding user is not nested into the output.
                ret.OnParseEntity += delegate(Object sender, ParseEntityEventArgs args) {
                    Group group = args.Entity as Group;
                    if (group != null) {
                        group.AddBy = null;
                    }
                };
                ret.OnParseProp += delegate(Object sender, ParsePropEventArgs args)
                {
                    // The variable is declared inside the callback, so each property starts from
                    // an empty name; a Post or Supervisor value that does not parse as a long or
                    // matches no member yields "".
                    string post = "";
                    if (args.PropName == "Password") {
                        // Handled is set for Password here, the same flag SaveMember's response
                        // sets for the names in its ignoreProps set.
                        args.Handled = true;
                    }
                    if (args.PropName == "Post") {
                        long mId;
                        // The stored value is parsed through ToString, so a numeric or string id
                        // both work. For example, Val 42 and a member with Id 42 named "Li Wei"
                        // add "post": "Li Wei".
                        if (long.TryParse(args.Val.ToString(), out mId))
                        {
                            User user = emptemp.Where(e => e.Id == mId).FirstOrDefault();
                            if (user != null)
                                post = user.FullName;
                        }
                        // JObject.Add throws if the key already exists, so "post" and "supervisor"
                        // must not be names that Represent already emits for a member.
                        args.JObject.Add("post", (JToken)post);
                    }
                    if (args.PropName == "Supervisor") {
                        long mId;
                        if (long.TryParse(args.Val.ToString(), out mId))
                        {
                            User user = emptemp.Where(e => e.Id == mId).FirstOrDefault();
                            if (user != null)
                                post = user.FullName;
                        }
                        args.JObject.Add("supervisor", (JToken)post);
                    }
                };
                // Each row is built with ret.Represent so that the callbacks above run, then given
                // fixed extra keys. "belongs" defaults to the string "null", not a JSON null, and
                // gender and city are always empty strings.
                ret.SetData("rows", r.Select(e => {
                    JObject o = ret.Represent(e);
                    o.Add("belongs", (JToken)"null");
                    o.Add("gender", (JToken)"");
                    o.Add("city", (JToken)"");

                    if (e.Belongs != null) {
                        // Belongs is represented with the controller's Represent, not ret's, and
                        // replaces the placeholder by indexer, because a second Add would throw.
                        o["belongs"] = (JToken)Represent(e.Belongs);
                    }
                    return o;
                }).ToList());
                // The total is counted separately from the paged query, using the same filter m
                // and no page or rows, so the grid can page through all matches.
                int count = mService.SelectMembersCount(m);
                ret.SetData("total", count);
                return ret;
            });
        }
        [HttpPost]
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult SaveMember() {
            return ServiceView(delegate() {
                IMemberService mService = WebContextManager.GetService<IMemberService>();
                MELVABEX.Models.Entity.User m = new MELVABEX.Models.Entity.User();
                // These locals are filled by the OnParseProp callback during ParseEntity and read
                // after it returns, so the callback must be attached before ParseEntity runs.
                string password = "", post = "", supervisor = "";
                long backPostId = 0, backSupervisorId = 0;
                List<User> emptemp = mService.SelectRealMembers();
                var act = new SysActionResult();
                act.OnParseProp += delegate(Object sender, ParsePropEventArgs args)
                {
                    // A blank or whitespace password is marked handled and not captured, so saving
                    // a member without typing a password leaves password empty and skips the
                    // hashing below.
                    if (args.PropName == "Password") {
                        String text = args.Val.ToString();
                        if (string.IsNullOrWhiteSpace(text))
                            args.Handled = true;
                        else {
                            password = args.Val.ToString();
                            args.Val = password;
                            args.Handled = false;
                        }
                    }
                    // The posted Post id is pulled out into backPostId, and the entity field gets
                    // 0 and is marked handled. The id reaches the service as a separate SaveMember
                    // argument. A value that does not parse leaves backPostId at 0.
                    if (args.PropName == "Post") {
                        long mId;
                        if (long.TryParse(args.Val.ToString(), out mId))
                        {
                            backPostId = mId;
                            args.Val = 0L;
                            args.Handled = true;
                        }
                    }
                    // Supervisor is treated the same way as Post: the parsed id goes to
                    // backSupervisorId and the field is zeroed. If the value does not parse,
                    // backSupervisorId stays 0.
                    if (args.PropName == "Supervisor") {
                        post = (string)args.Val;
                        long mId;
                        if (long.TryParse(args.Val.ToString(), out mId))
                        {
                            backSupervisorId = mId;
                            args.Val = 0L;
                            args.Handled = true;
                        }
                    }
                };
                // ParseEntity fires the callbacks above for each posted property and returns the
                // filled User, which is cast back to the entity type.
                m = (MELVABEX.Models.Entity.User)ParseEntity(m, act);
                // Stored as the login checks it: the account's salted hash.
                if (!string.IsNullOrEmpty(password))
                    m.Password = MELVABEX.Utility.CommonMethod.CombinePassword(m.UserName, password);
                // FullName is LastName followed by the first element of GetAreaName(FirstName),
                // but only when LastName is non-empty and that result has at most one element. In
                // every other case FullName is cleared to "".
                if(!string.IsNullOrEmpty(m.LastName) && HHChineseAdapter.GetAreaName(m.FirstName).Length <= 1)
                {
                    m.FullName = m.LastName + string.Join("", HHChineseAdapter.GetAreaName(m.FirstName).Take(1));
                }
                else
                {
                    m.FullName = "";
                }
                var user = emptemp.Where(e => e.Id == backSupervisorId).FirstOrDefault();
                if (user != null)
                    supervisor = user.FullName;

                // The service gets the member together with the two ids taken out during parsing,
                // because those fields were zeroed on the entity itself.
                var result = mService.SaveMember(m, backPostId, backSupervisorId);
                // This second SysActionResult only shapes the response: any property named in
                // ignoreProps, here Password, is flagged handled when the saved member is
                // represented.
                HashSet<string> ignoreProps = new HashSet<string> { "Password" };
                var ret = new SysActionResult();
                ret.OnParseProp += delegate(Object sender, ParsePropEventArgs args)
                {
                    args.Handled = ignoreProps.Contains((string)args.PropName);
                };
                act.SetData("id", result.Id);
                // The response is built from the saved entity returned by the service, represented
                // through ret so that the Password rule applies.
                return result.SimpleResult(ret.Represent(result));
            });
        }
        [HttpPost]
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult RemoveMember(String token, long id) {
            return ServiceView(delegate() {
                IMemberService mService = WebContextManager.GetService<IMemberService>();
                ActionResult ret;
                // The member is looked up first, so an unknown id returns the BM028 not-found
                // message without calling RemoveMember; otherwise RemoveMember runs and BMSuccess
                // is returned.
                User m = mService.SelectMemberById(id);
                if (m == null) {
                    ret = MELVABEX.Business.BusinessMessage.BM028(SiteLocalize.MELVABEX_Settings_Member_NotFind);
                }
                else {
                    mService.RemoveMember(id);
                    ret = MELVABEX.Business.BusinessMessage.BMSuccess;
                }
                return Result(ret);
            });
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of pass with MD5 and Base64-encodes the 16-byte digest, which
        /// always gives a 24-character string ending in "==".
        /// </summary>
        private string MD5(string pass) { //md5加密
            var algorithm = MD5CryptoServiceProvider.Create();
            var buffer = Encoding.UTF8.GetBytes(pass);
            return Convert.ToBase64String(algorithm.ComputeHash(buffer));
        }

        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult ImportMembers() {
            return ServiceView(delegate() {
                IMemberService mService = WebContextManager.GetService<IMemberService>();
                // The import is done entirely by the service, which takes no request arguments
                // here, and its result is returned unchanged.
                var result = mService.ImportMembers();
                return Result(result);
            });
        }

        [HttpPost]
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult SaveMemberNote(long userId, string note)
        {
            return ServiceView(delegate()
            {
                IMemberService mService = WebContextManager.GetService<IMemberService>();
                Member model = new Member();
                
                SysActionResult act = new SysActionResult();
                // ParseEntity fills a Member from the request, but the save itself takes only the
                // userId and note action parameters.
                model = (Member)ParseEntity(model, act);
                return Result(mService.SaveMemberNote(userId, note));
            });
        }
        [HttpPost]
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult UploadMemberPhoto()
        {
            return ServiceView(delegate()
            {
                MemberPhotoModel model = new MemberPhotoModel();
                // MemberPhotoModel does the save itself, and its return value becomes the
                // response.
                return Result(model.Save());
        
            });
        }
//end of others_method
//start of others_method
        [HttpGet]
        [AcceptVerbs(HttpVerbs.Get)]
        public ActionResult MemberMgrModel(long? userId)
        {
            // The model is built inside the ServiceReturn delegate, so a null userId is passed
            // through to the MemberMgrModel constructor as it is.
            return ServiceReturn<MemberMgrModel>(() => new MemberMgrModel(userId));
        }
//end of others_method

//start of others_method
        [HttpGet]
        [AcceptVerbs(HttpVerbs.Get)]
        public ActionResult Posts(PostQuery i, int? page, int? rows)
        {
            return ServiceView(delegate()
            {
                IPostService pService = WebContextManager.GetService<IPostService>();
                // Posts are fetched with paging first, and SelectPostsOrdered then reorders that
                // page before it is shaped into tree nodes.
                var r = pService.SelectPosts(i, page, rows);
                var ret = new SysActionResult();
                var r1 = pService.SelectPostsOrdered(r);
                ret.OnParseEntity += delegate(Object sender, ParseEntityEventArgs args)
                {
                    Group group = args.Entity as Group;
                    if (group != null)
                    {
                        group.AddBy = null;
                    }
                };

                // Nodes use the controller's Represent and gain a "value" key holding the post
                // name.
                var treedata = r1.Select(e => {
                    JObject o = Represent(e);
                    o.Add("value", (JToken)e.Name);
                    return o;
                }).ToList();

                // The list is wrapped as { posts: [...] }, not in the rows/total shape that
                // Members uses.
                return Result(new { posts = treedata });
            });
        }

        [HttpPost]
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult SavePost()
        {
            return ServiceView(delegate()
            {
                IPostService pService = WebContextManager.GetService<IPostService>();
                Post p = new Post();
                SysActionResult act = new SysActionResult();

                // The post is filled from the request and saved, and only the id of the saved post
                // is returned.
                p = (Post)ParseEntity(p, act);
                p = pService.SavePost(p);
                return Result(new { id = p.Id });
        
            });
        }

        /// <summary>
        /// Computes a target id by rounding the last four digits up to the next hundred and adding
        /// the block count carried in postCode. On the first pass the new remainder is never below
        /// postCode, so the loop adds 10000 and the second pass moves into the next block. For
        /// example, 30750 gives 30800 first, then 40800, which is returned because 800 is below
        /// 10750 and above 256.
        /// </summary>
        static long getNewId(long postid)
        {
            long postCode = postid % 10000;
            while (true)
            {
                postid = (postid / 10000) * 10000 + (postCode - postCode % 100) + 100;
                if (postid % 10000 < postCode && postid % 10000 > 256)
                    return postid;
                postCode += 10000;
            }
        }

        [HttpPost]
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult RemovePost(string token, long? id)
        {
            return ServiceView(delegate()
            {
                IPostService pService = WebContextManager.GetService<IPostService>();
                ActionResult ret;
                Post p = pService.SelectPost(id);
                // The checks run in order: a missing post gives NF, a post in the recycle bin
                // gives AF, and only otherwise is removal by token attempted.
                if (p == null)
                {
                    ret = MELVABEX.Business.BusinessMessage.NF(SiteLocalize.MELVABEX_Settings_Post_NotFind);
                }
                else if (p.InRecycleBin)
                {
                    ret = MELVABEX.Business.BusinessMessage.AF(SiteLocalize.MELVABEX_Settings_Post_CantDel);
                }
                else
                {
                    ret = pService.RemovePostByToken(token, id);
                }
                return Result(ret);
        
            });
        }
        [HttpPost]
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult UpwardPost(string token, long? id)
        {
            return ServiceView(delegate()
            {
                IPostService pService = WebContextManager.GetService<IPostService>();
                Post p = pService.SelectPost(id);
                if (p == null)
                    return Result(MELVABEX.Business.BusinessMessage.NF(SiteLocalize.MELVABEX_Settings_Post_NotFind));

                long postid = p.Id;
                // Posts whose last four digits are below 512 are refused before getNewId is
                // called.
                long postCode = postid % 10000;
                if (postCode < 512)
                    return Result(MELVABEX.Business.BusinessMessage.AF(SiteLocalize.MELVABEX_Settings_Post_CantUp));
                long newid = getNewId(postid);
                if (newid == -1)
                {
                    return Result(MELVABEX.Business.BusinessMessage.AF(SiteLocalize.MELVABEX_Settings_Post_CantUp));
                }
                else
                {
                    // The post is written under its new id before the old id is removed below, so
                    // its data exists under the target id when the old record goes.
                    p.Id = newid;
                    pService.SavePost(p);
                }

                // Removal uses the original id parameter, not p.Id, which now holds the new id.
                ActionResult ret = pService.RemovePostByToken(token, id);

                return Result(ret);
        
            });
        }

        /// <summary>
        /// Returns a target id whose last four digits are the remainder rounded down to the hundred
        /// plus one, or -1. Remainders below 257 are refused, and so is a result of 256 or less.
        /// For example, 30750 gives 30701. When the id has no block above 10000 and is already at a
        /// hundred plus one, such as 701, it moves on by 10000 to 10701.
        /// </summary>
        static long getPrevId(long postid)
        {
            long postCode0 = postid % 10000;
            if (postCode0 < 257)
                return -1;
            long postCode = postCode0;
            while (true)
            {
                postid = (postid / 10000) * 10000 + (postCode - postCode % 100) + 1;
                if (postid % 10000 <= 256)
                    return -1;
                if (postid % 10000 == postCode - 100)
                    return -1;
                if (postid % 10000 > 256 && postid != postCode0)
                    return postid;
                postCode += 10000;
            }
        }
        [HttpPost]
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult SwapPost(string token1, long? id1, string token2, long? id2)
        {
            return ServiceView(delegate()
            {
                IPostService pService = WebContextManager.GetService<IPostService>();

                Post p1 = pService.SelectPost(id1);
                Post p2 = pService.SelectPost(id2);
                if (p1 == null || p2 == null)
                    return Result(MELVABEX.Business.BusinessMessage.NF(SiteLocalize.MELVABEX_Settings_Post_NotFind));

                long postid1 = p1.Id;
                long postid2 = p2.Id;
                long postid1_0 = postid1;
                long postCode1 = postid1 % 10000;
                // Both posts are checked before any write: each remainder must be at least 256,
                // and both getPrevId calls must succeed. A refused swap therefore changes nothing.
                if (postCode1 < 256)
                    return Result(MELVABEX.Business.BusinessMessage.AF(SiteLocalize.MELVABEX_Settings_Post_CantUp));
                long postCode2 = postid2 % 10000;
                if (postCode2 < 256)
                    return Result(MELVABEX.Business.BusinessMessage.AF(SiteLocalize.MELVABEX_Settings_Post_CantUp));

                long newid1 = getPrevId(postid2);
                // newid2 is derived from newid1, not from p1's id, so both targets follow from
                // p2's position. For example, id2 30750 gives newid1 30701, and getPrevId(30701)
                // gives 30701 again.
                long newid2 = getPrevId(newid1);
                if (newid1 == -1 || newid2 == -1)
                    return Result(MELVABEX.Business.BusinessMessage.AF(SiteLocalize.MELVABEX_Settings_Post_CantUp));

                // p2 is saved and removed under id2, then saved again as id2 minus 1.
                pService.SavePost(p2);
                pService.RemovePostByToken(token2, id2);
                p2.Id = postid2 - 1;
                pService.SavePost(p2);

                // p1 is then saved as newid1, its original id1 is removed, and it is saved once
                // more as newid2.
                postid1 = newid1;
                p1.Id = postid1;
                pService.SavePost(p1); 
                pService.RemovePostByToken(token1, id1);
                postid1 = newid2;
                p1.Id = postid1;
                pService.SavePost(p1);

                postid2 = postid1_0 - 1;
                // id2 is decremented so that this removal uses id2 minus 1, the id p2 was last
                // saved under. Its result is the response of the whole swap.
                id2 -= 1;
                ActionResult ret = pService.RemovePostByToken(token2, id2);

                return Result(ret);
        
            });
        }

//end of others_method
//start of others_method
        [HttpGet]
        [AcceptVerbs(HttpVerbs.Get)]
        public ActionResult RoleModel()
        {
            // Both RoleModel actions defer construction to ServiceReturn; RoleInfo passes the
            // possibly null id to the constructor.
            return ServiceReturn<RoleModel>(() => new RoleModel());
        }

        [HttpGet]
        [AcceptVerbs(HttpVerbs.Get)]
        public ActionResult RoleInfo(long? id)
        {
            return ServiceReturn<RoleModel>(() => new RoleModel(id));
        }

        [HttpPost]
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult SaveRole()
        {
            return ServiceView(delegate()
            {
                MemberShip memberShip = MemberShip.GetMemberShip();
                bool EditRole, EditModule, EditUser, GrantPower, CheckAsset;
                // A user with the add power passes at once. Otherwise the edit check runs with the
                // Throw behavior, unlike the Return used for the add check.
                if (HasAuthorize(PowerConstant.Settings_Role_Add, 0, AuthCheckBehavior.Return))
                    EditRole = true;
                else
                {
                    EditRole = memberShip.HasAuthorize(PowerConstant.Settings_Role_Edit, 0, AuthCheckBehavior.Throw);
                }

                EditModule = EditUser = GrantPower = CheckAsset = EditRole || memberShip.IsAdmin;

                IRoleService rService = WebContextManager.GetService<IRoleService>();
                Role role = new Role();
                var act = new SysActionResult();
                // Whatever IsBuildIn value is posted, the parse callback replaces it with false
                // and marks it handled, so the role is parsed with IsBuildIn false.
                act.OnParseProp += delegate(Object sender, ParsePropEventArgs args)
                {
                    if (args.PropName == "IsBuildIn")
                    {
                        args.Val = false;
                        args.Handled = true;
                    }
                };
                role = (Role)ParseEntity(role, act);
                // If SaveRole returns without throwing, the response always reports success and
                // carries the service's return value as Data.
                Result actR = new Result {
                    Success = true,
                    Data = rService.SaveRole(role),
                    Message = "success"
                };
                return actR;
            });
        }

        [HttpPost]
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult RemoveRole(String token, long? id)
        {
            return ServiceView(delegate()
            {
                IRoleService rService = WebContextManager.GetService<IRoleService>();
                ActionResult ret;
                // The checks run in order: a missing role gives NF, a built-in role is refused
                // even when no users hold it, and a role still assigned to users gives AF. Only
                // after all three does removal by token run.
                Role p = rService.SelectRole(id);

                if (p == null)
                {
                    ret = MELVABEX.Business.BusinessMessage.NF(SiteLocalize.MELVABEX_Settings_Role_NotFind);
                }
                else if (p.IsInnerRole){
                    ret = MELVABEX.Business.BusinessMessage.AF(SiteLocalize.MELVABEX_Settings_Role_CantBuildIn);
                }
                else if (rService.CheckRoleHasUser(id))
                {
                    ret = MELVABEX.Business.BusinessMessage.AF(SiteLocalize.MELVABEX_Settings_Role_InUse);
                }
                else 
                {
                    ret = rService.RemoveRoleByToken(token, id);
                }

                return Result(ret);
        
            });
        }

        /// <summary>
        /// NonAction keeps MVC from routing to this method, so it runs only when called directly.
        /// </summary>
        [HttpGet]
        [AcceptVerbs(HttpVerbs.Get)]
        [NonAction]
        public ActionResult Roles(RoleQuery r, int? page, int? rows, string sort, string order)
        {
            return ServiceView(delegate()
            {
                IRoleService rService = WebContextManager.GetService<IRoleService>();
                MemberShip memberShip = MemberShip.GetMemberShip();

                Group gr = (r != null && r.Name != null && r.RoleName != "undefined") ? rService.SelectGroupByName(r.RoleName) : null;
                IQuery q = rService.QueryRoleAll(r);
                Group addr = null;
                // The group argument is always null here, so only the query q, the paging and the
                // sort filter the roles.
                List<Role> roles = rService.SelectFilteredRolesByQueryOrGroup(addr, q, page, rows, sort, order);
                var ret = new SysActionResult();
                ret.OnParseEntity += delegate(Object sender, ParseEntityEventArgs args)
                {
                    // Page-level flags are added when the "data" property is represented. Each
                    // comes from a HasAuthorize check with Return behavior on a fixed power id.
                    if (args.PropName == "data")
                    {
                        args.JObject.Add("addRole", (JToken)memberShip.HasAuthorize(9050002L, 0L, AuthCheckBehavior.Return));
                        args.JObject.Add("removeRole", (JToken)memberShip.HasAuthorize(9050004L, 0L, AuthCheckBehavior.Return));
                        args.JObject.Add("editUser", (JToken)memberShip.HasAuthorize(9050006L, 0L, AuthCheckBehavior.Return));
                        args.JObject.Add("editModule", (JToken)memberShip.HasAuthorize(9050005L, 0L, AuthCheckBehavior.Return));
                    }
                    if (args.PropName == "rows")
                    {
                        // Each row gets all four flags, which default to false when the entity is
                        // not a Role or the current user has no Role.
                        Role role = args.Entity as Role;
                        bool editRole = false, removeRole = false, grantPower = false, checkAsset = false;
                        if (role != null)
                        {
                            role.AddBy = null;
                            if (memberShip.Role != null)
                            {
                                if (role.IsInnerRole)
                                {
                                    // Built-in roles can be edited, granted or checked only by an
                                    // admin, and an admin cannot remove the built-in role they
                                    // hold themselves.
                                    editRole = grantPower = checkAsset = memberShip.IsAdmin;
                                    removeRole = memberShip.IsAdmin && memberShip.Role.Id != role.Id;
                                }
                                else
                                {
                                    // For other roles, each flag is a separate HasAuthorize check
                                    // on a fixed power id.
                                    editRole = memberShip.HasAuthorize(9050003L, 0L, AuthCheckBehavior.Return);
                                    removeRole = memberShip.HasAuthorize(9050004L, 0L, AuthCheckBehavior.Return);
                                    grantPower = memberShip.HasAuthorize(9050007L, 0L, AuthCheckBehavior.Return);
                                    checkAsset = memberShip.HasAuthorize(9200008L, 0L, AuthCheckBehavior.Return);
                                }
                            }
                        }
                        args.JObject.Add("editRole", (JToken)editRole);
                        args.JObject.Add("removeRole", (JToken)removeRole);
                        args.JObject.Add("grantPower", (JToken)grantPower);
                        args.JObject.Add("checkAsset", (JToken)checkAsset);
                    }
                };
                // Rows are represented through ret so that the flag callback runs on each role. No
                // total is set.
                ret.SetData("rows", roles.Select(e=>ret.Represent(e)).ToList());
                return ret;
            });
        }
        [HttpGet]
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult AutoRoles(AutoRoleQuery a)
        {
            return ServiceView(delegate()
            {
                IRoleService rService = WebContextManager.GetService<IRoleService>();

                // The rows come from AllRoles, which takes no argument, so the query a does not
                // filter the returned list.
                IQuery q = rService.QueryRoleByOrder(a);
                var ret = new SysActionResult();
                ret.OnParseEntity += delegate(Object sender, ParseEntityEventArgs args)
                {
                    Group group = args.Entity as Group;
                    if (group != null)
                    {
                        group.AddBy = null;
                    }
                };
                IList<Role> rows = rService.AllRoles();
                ret.SetData("rows", rows);
                return ret;
            });
        }

//end of others_method
//start of others_method
        [HttpPost]
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult RoleAuth()
        {
            return ServiceView(delegate()
            {
                IRoleService rService = WebContextManager.GetService<IRoleService>();
                // long.Parse throws if the id field is missing or not numeric, and that happens
                // before any service call.
                long id = long.Parse(Request.Form["id"]);
                String auth = Request.Form["auth"]; 
                List<long> authList = new List<long>();
                if(!string.IsNullOrEmpty(auth)) 
                {
                    // The auth field is a comma-separated list of power ids: "3,7,12" becomes [3,
                    // 7, 12], and an empty field gives an empty list. An empty entry, as in
                    // "3,,7", makes Convert.ToInt64 throw.
                    authList = auth.Split(',').AsEnumerable().Select(x => Convert.ToInt64(x)).ToList(); 
                }
                // The current grants are loaded so that SaveRoleAuth receives both the old and the
                // new lists for the role.
                List<RoleAuth> oldAuthList = rService.SelectRoleAuthByRoleId(id);

                ActionResult result = rService.SaveRoleAuth(id, oldAuthList, authList);
                return Result(result);
      
            });
        }

        [HttpGet]
        [AcceptVerbs(HttpVerbs.Get)]
        public ActionResult SelectRoleAuth(RoleAuthQuery roleAuth, int? page, int? rows)
        {
            return ServiceView(delegate()
            {
                IRoleService rService = WebContextManager.GetService<IRoleService>();
                List<RoleAuth> result = rService.SelectRoleAuth(roleAuth, page, rows);
                var ret = new SysActionResult();
                ret.OnParseEntity += delegate(Object sender, ParseEntityEventArgs args)
                {
                    Group group = args.Entity as Group;
                    if (group != null)
                    {
                        group.AddBy = null;
                    }
                };

                // Each grant becomes a tree node whose id and text are the power's id and name,
                // with an empty children array. "id" is removed first because JObject.Add throws
                // on an existing key.
                var treedata = result.Select(e => { 
                    JObject o = Represent(e);
                    o.Remove("id");
                    o.Add("id", e.Power.Id);
                    o.Add("text", e.Power.Name);
                    o.Add("children", new JArray());
                    return o;
                }).ToList();

                return Result(new {powers = treedata});
        
            });
        }
//end of others_method
//start of others_method
        [HttpGet]
        [AcceptVerbs(HttpVerbs.Get)]
        public ActionResult Powers()
        {
            return ServiceView(delegate()
            {
                IRoleService rService = WebContextManager.GetService<IRoleService>();
                // Every power from the service is returned under "powers", with no paging or
                // filter.
                List<Power> result = rService.SelectPowers();
                return Result(new { powers = result});
        
            });
        }
//end of others_method
//start of others_method
        [HttpGet]
        [AcceptVerbs(HttpVerbs.Get)]
        public ActionResult SelectPowers(long? Id)
        {
            return ServiceView(delegate()
            {
                IRoleService rService = WebContextManager.GetService<IRoleService>();
                // Request's indexer searches the query string, the form, cookies and server
                // variables, so auth can come from any of them. It is parsed the same way as in
                // RoleAuth.
                String auth = Request["auth"];
                List<long> authList = new List<long>();
                if (!string.IsNullOrEmpty(auth))
                {
                    authList = auth.Split(',').AsEnumerable().Select(x => Convert.ToInt64(x)).ToList();
                }
                Role role = rService.SelectRole(Id);
                bool EditRole, EditModule, EditUser, GrantPower, CheckAsset;

                // This is the same add-then-edit check as SaveRole, but here the edit check uses
                // Return, so a user without either power does not throw.
                if (HasAuthorize(PowerConstant.Settings_Role_Add, 0, AuthCheckBehavior.Return))
                    EditRole = true;
                else
                {
                    var memberShip = MemberShip.GetMemberShip();
                    EditRole = memberShip.HasAuthorize(PowerConstant.Settings_Role_Edit, 0, AuthCheckBehavior.Return);
                }
                // The service's ActionResult is nested under "powers" in the response.
                ActionResult result = rService.SelectPowers(authList, Id);
                return Result(new {powers = result});
        
            });
        }

        [HttpGet]
        [AcceptVerbs(HttpVerbs.Get)]
        public ActionResult WorkAppointment()
        {
            return ServiceView(delegate()
            {
                IRoleService rService = WebContextManager.GetService<IRoleService>();
                // The work-appointment roles come entirely from the service and are returned under
                // "roles".
                List<Role> result = rService.SelectWorkAppointment();
                return Result(new { roles = result });        
            });
        }
//end of others_method
    }
}
