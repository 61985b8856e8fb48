/*
 * Serves JSON for a settings screen that manages posts and the groups they belong to. Read actions
 * leave out records flagged InRecycleBin and reshape entities in a callback passed to ToJson or
 * ToJson2. Write actions first check a permission code through checkSettingAuth and then hand the
 * bound Post to its own Save, Edit, MoveToRecycleBin or Del method. Groups form a tree through
 * ParentId: getGroupChild builds it recursively, and GetGroupTree hangs it under a root node read
 * from BaseController.rootGroup after loadRootGroup runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Models;
using System.IO;
using MELVABEX.Utils;
using System.Text.RegularExpressions;
using System.Transactions;
using System.Data.SqlClient;
using System.Data;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using NHibernate.Util;
using NHibernate.Transaction;
using Group = MELVABEX.Models.Entity.Group;

namespace MELVABEX.Controllers
{
    public partial class SettingsController : BaseController
    {
        #region Post
        /// <summary>
        /// 取得部门下或全局部门下的职位
        /// </summary>
        /// <param name="id">部门ID</param>
        /// <param name="getPost">falses 取id部门职位 ，true 取全局部门下职位</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult GetGroupPost(ICBCRMQueryFactory factory, MemberShip memberShip, string id, bool? getPost, string q = null)
        {
            // The filter text is trimmed only when supplied; a null q stays null and goes on to
            // getGroupPosts as null.
            if (q != null) q = q.Trim();

            // The lookup is left to getGroupPosts. getPost chooses between the posts of the group
            // given by id and those of the global group, as the summary above describes.
            List<Group> returnPosts = getGroupPosts(factory, memberShip, id, getPost, q);

            // The groups go out unchanged, and _parseUserAction is given as the callback that
            // reshapes the payload before serialization.
            return ToJson2(true, "", "", returnPosts, ret => _parseUserAction(ret));
        }
        /// <summary>
        /// This callback replaces ret.Data in place. It expects a List&lt;Group&gt; or null, and
        /// null gives an empty list. Each Posts list is reduced to Id and Name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void _parseUserAction(SysActionResult2 ret)
        {
            // Each group is swapped for its shape. Posts in the recycle bin are filtered out of
            // each group's Posts list. The group's own InRecycleBin is passed through unfiltered,
            // so binned groups can still show up in the result.
            ret.Data = ((List<Group>)ret.Data ?? new List<Group>()).Select(group => new
                {
                    Name = group.Name,
                    Id = group.Id,
                    InRecycleBin = group.InRecycleBin,
                    Posts = (group.Posts ?? new List<Post>()).Where(tmp => tmp.InRecycleBin == false).Select(tmp => new
                    {
                        Id = tmp.Id,
                        Name = tmp.Name
                    })
                }).ToList();
        }

        /// <summary>
        /// 获取职位与部门
        /// </summary>
        /// <param name="factory">工厂</param>
        /// <param name="id">职位Id</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpGet]
        [SysLogFilter("查看职位")]
        public ActionResult GetPost(ICBCRMQueryFactory factory, long? id, long? gid)
        {
            // The recycle-bin filter comes first, and the optional id and gid filters are added
            // after it. With neither given, every post not in the bin is returned.
            var query = factory.Create<Post>().Where(tmp => tmp.InRecycleBin == false);
            if (id.HasValue)
            {
                query = query.Where(p => p.Id == id);
            }
            if (gid.HasValue)
            {
                query = query.Where(p => p.Group == gid);
            }
            // Every group not in the bin is loaded once. Each post's group is then matched in
            // memory rather than by a query per post.
            var grouptemp = factory.Create<Group>().Where(tmp => tmp.InRecycleBin == false).ToList();
            return ToJson(true, "", "", query, ret =>
            {
                List<Dictionary<String, Object>> Listdicts = new List<Dictionary<String, Object>>();
                // The loop enumerates the post query itself, not ret.Data, so the filters built
                // above decide which posts are listed.
                foreach (var item in query)
                {
                    Group grouplist = grouptemp.Find(t => t.Id == (long)item.Group);
                    // A post whose group is in the recycle bin, or no longer exists, is left out
                    // even though the post itself is not binned. For example, gid=5 with group 5
                    // binned gives an empty list.
                    if (grouplist != null)
                    {
                        Dictionary<String, Object> dict = new Dictionary<string, object>();
                        dict.Add("Id", item.Id);
                        dict.Add("Name", item.Name);
                        dict.Add("Descrip", item.Descrip);
                        dict.Add("Group", grouplist.Id);
                        dict.Add("GroupName", grouplist.Name);
                        Listdicts.Add(dict);
                    }
                }
                // The dictionaries replace ret.Data, so the client sees Id, Name, Descrip, Group
                // and GroupName rather than the entity's own fields.
                ret.Data = Listdicts;
            });
        }

        /// <summary>
        /// 职位已部门
        /// </summary>
        /// <param name="factory">工厂</param>
        /// <param name="id">职位Id</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpGet]
        [SysLogFilter("查看职位")]
        public ActionResult GetPostToGroup(ICBCRMQueryFactory factory, long? id)
        {
            // Here id is matched against the post's Group, not the post's own Id. The call
            // therefore lists the posts of one group, or of all groups when id is absent.
            var query = factory.Create<Post>().Where(p => p.InRecycleBin == false);
            if (id.HasValue)
            {
                query = query.Where(p => p.Group == id);
            }
            var grouptemp = factory.Create<Group>().Where(p => p.InRecycleBin == false).ToList();
            return ToJson(true, "", "", query, ret =>
            {
                List<Dictionary<String, Object>> Listdicts = new List<Dictionary<String, Object>>();
                foreach (var item in query)
                {
                    Group grouplist = grouptemp.Find(t => t.Id == (long)item.Group);
                    // As in GetPost, posts whose group is binned or missing are dropped. The
                    // output has no Group id key, only GroupName.
                    if (grouplist != null)
                    {
                        Dictionary<String, Object> dict = new Dictionary<string, object>();
                        dict.Add("Id", item.Id);
                        dict.Add("Name", item.Name);
                        dict.Add("Descrip", item.Descrip);
                        dict.Add("GroupName", grouplist.Name);
                        Listdicts.Add(dict);
                    }
                }
                ret.Data = Listdicts;
            });
        }

        /// <summary>
        /// 创建职位
        /// </summary>
        /// <param name="post"></param>
        /// <param name="bossId">领导</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SysLogFilter("新增职位")]
        [HttpPost]
        public ActionResult AddPost(MemberShip memberShip, Post post, long? bossId)
        {
            // The permission check runs before anything touches the post. On failure the error
            // message is returned and Save is not called.
            bool boolCheckAuth = this.checkSettingAuth(memberShip, 9040202);
            if (!boolCheckAuth)//没有权限
            {
                return ToJson(false, "对不起没有编辑权限，请与管理员联系！");
            }
            post.Save(bossId);
            return ToJson(true, "保存成功");
        }

        /// <summary>
        /// 编辑职位
        /// </summary>
        /// <param name="post"></param>
        /// <param name="bossId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SysLogFilter("修改职位")]
        [HttpPost]
        public ActionResult EditPost(MemberShip memberShip, Post post, long? bossId)
        {
            // Edit uses its own permission code, separate from the one for add and delete.
            bool boolCheckAuth = this.checkSettingAuth(memberShip, 9040203);
            if (!boolCheckAuth)//没有权限
            {
                return ToJson(false, "对不起没有编辑权限，请与管理员联系！");
            }
            post.Edit(bossId);
            return ToJson(true, "保存成功");
        }

        /// <summary>
        /// 移到回收站（普通方式）
        /// </summary>
        /// <param name="post"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SysLogFilter("删除职位")]
        [HttpPost]
        [IgnoreValidateFilter]
        public ActionResult PostToRecycleBin(MemberShip memberShip, Post post, long? id)
        {
            // Moving to the recycle bin and DelPost check the same permission code, so one grant
            // allows both.
            bool boolCheckAuth = this.checkSettingAuth(memberShip, 9040204);
            if (!boolCheckAuth)//没有权限
            {
                return ToJson(false, "对不起没有编辑权限，请与管理员联系！");
            }
            post.MoveToRecycleBin();
            return ToJson(true, "删除成功");
        }

        /// <summary>
        /// 删除职位
        /// </summary>
        /// <param name="id">职位Id</param>
        /// <returns>删除结果</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [IgnoreValidateFilter]
        [SysLogFilter("删除职位")]
        [HttpPost]
        public ActionResult DelPost(MemberShip memberShip, Post post, long? bossId)
        {
            bool boolCheckAuth = this.checkSettingAuth(memberShip, 9040204);
            if (!boolCheckAuth)//没有权限
            {
                return ToJson(false, "对不起没有编辑权限，请与管理员联系！");
            }
            // Unlike PostToRecycleBin, this calls Del on the bound post.
            post.Del();
            return ToJson(true, "删除成功");
        }

        #endregion

        #region group

        /// <summary>
        /// 部门树
        /// </summary>
        /// <param name="factory">工厂</param>
        /// <returns>部门树</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult GetGroupTree(MemberShip memberShip, ICBCRMQueryFactory factory)
        {
            // Binned groups are removed before the tree is built. Their children, unless binned
            // too, are never reached and so drop out of the tree.
            List<Group> group = factory.Query<Group>(false, null).Where(p => p.InRecycleBin == false).ToList();
            // A pid of 0 makes getGroupChild start from the groups whose ParentId is null.
            List<Group> children = getGroupChild(group, 0);
            loadRootGroup(factory);

            //构造根节点
            var rootGroup = new Group();
            // BaseController.rootGroup is read only after loadRootGroup(factory) has been called.
            // The root node is a new Group that is not saved, carrying only that Id and GroupName.
            rootGroup.Id = BaseController.rootGroup.Id;
            rootGroup.Name = BaseController.rootGroup.GroupName;
            rootGroup.Children = children;

            // Each nested Group of Children gets the same projection, so the whole tree has one shape.
            Func<Group, object> parsProp = null;
            // parsProp is declared null first so the lambda can call itself on Children. key and
            // id both carry Id, and name and title both carry Name.
            parsProp = p => new
            {
                key = p.Id,
                id = p.Id,
                inRecycleBin = p.InRecycleBin,
                name = p.Name,
                title = p.Name,
                descrip = p.Descrip,
                children = (p.Children ?? new List<Group>()).Select(parsProp).ToList()
            };
            //返回Json树
            return ToJson2(true, "", "", new { rootGroup = parsProp(rootGroup) });
        }

        /// <summary>
        /// The result is the list of direct children of pid, each with Children, ChildrenNum and
        /// State set on the entity objects themselves. For example, with A (parent null), B (parent
        /// A) and C (parent B), pid 0 gives [A]. A gets [B] and B gets [C], so A and B are "closed"
        /// while C is "open" with ChildrenNum 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<MELVABEX.Models.Entity.Group> getGroupChild(List<MELVABEX.Models.Entity.Group> groups, long pid)
        {
            List<Group> temp;
            // 处理根节点
            if (pid == 0)
                temp = groups.Where(p => p.ParentId == null).ToList();
            else
                temp = groups.Where(p => p.ParentId == pid).ToList();

            //构造下级树
            if (pid > 0)
                groups = groups.Where(p => p.ParentId != pid).ToList();
            else
                groups = groups.Where(p => p.ParentId != null).ToList();

            //循环构造下级树
            temp.ForEach(p =>
            {
                // Each child of pid starts its own recursion over the same reduced list.
                var children = getGroupChild(groups, p.Id);
                p.Children = children;
                p.ChildrenNum = children.Count();
                p.State = children.Count() == 0 ? "open" : "closed";

            });
            return temp;
        }

        /// <summary>
        /// 查看当前登录账户的上级部门用户列表
        /// </summary>
        /// <param name="factory">数据工厂</param>
        /// <param name="memberShip">登录票证</param>
        /// <returns>上级部门用户列表</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SysLogFilter("查看上级部门、用户列表")]
        [HttpGet]
        public ActionResult GetSuperiorGroupUser(ICBCRMQueryFactory factory, MemberShip memberShip)
        {
            // GetCurrMemberShipSuperiorGroupUsers builds the user list from the current
            // membership; this action only reshapes it.
            List<User> users = this.GetCurrMemberShipSuperiorGroupUsers(factory, memberShip);
            // a.Group is read for every user, so a user with no Group would throw here. The whole
            // Group object is included in the result along with its Id and Name.
            var queryRet = users.Select(a => new { a.Group, GroupId = a.Group.Id, GroupName = a.Group.Name, UserId = a.Id, UserName = a.FullName });
            // The callback does nothing, so the projected users are the payload as built.
            return ToJson(true, "成功获取部门列表", "", queryRet, ret => { });
        }

        #endregion
    }
}
