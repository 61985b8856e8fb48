/*
 * Adds non-action helpers that read group, post, dictionary and recruit data through the query
 * factory from MELVABEXAppContext. getGroupPost walks a group's Children recursively and merges
 * the posts of groups reached more than once. userPostRelativeGroup sets each user's position name
 * from one in-memory list of posts. The dictionary readers filter DictionaryDetail rows by parent
 * id, several of them fixed to parent 22. Two methods turn rows into JSON arrays of Id/Name
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using System.Web.Security;
using Brivenex.QDF.Core;
using MELVABEX.Utils;
using Spring.Context;
using Spring.Context.Support;
using Spring.Data.NHibernate;
using System.Web;
using MELVABEX.Models.Entity;
using Brivenex.QDF.IDAL;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;
using Group = MELVABEX.Models.Entity.Group;
using System.Web.Caching;
using System.Data;
using System.Data.Common;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 系统自定义控制器基类
    /// 主要用于Se认证提醒及获取member的显示名称、删除附件时验证该附件是否归属于当前系统。
    /// </summary>
    [HandleError]//必须
    public partial class BaseController : Controller
    {

        //获取member对象03-14
        [NonAction]
        public List<Group> getGroupPost(ICBCRMQueryFactory factory, MemberShip memberShip, Nullable<long> rid, Nullable<bool> getPost, string q)
        {
            // If no group matches rid, the method returns an empty list.
            MELVABEX.Models.Entity.Group g = factory.Query<Group>().FirstOrDefault(m => m.Id == rid);
            List<MELVABEX.Models.Entity.Group> groups = new List<MELVABEX.Models.Entity.Group>();
            if (g != null)
            {
                // A null getPost counts as true. Only false stops the recursion and returns just
                // this group.
                if (getPost == null || getPost == true)
                {
                    // Each child's subtree is fetched recursively and merged into groups by group
                    // Id, so descendants come before the parent. Example: root R with children A
                    // and B gives [A, B, R].
                    g.Children.Select(c => c.Id).ToList().ForEach(childId => getGroupPost(factory, memberShip, childId, getPost, q).ForEach(cg =>
                    {
                        // A group met a second time is not added again. Its posts are unioned into
                        // the entry already in the list.
                        MELVABEX.Models.Entity.Group _g = groups.Find(m => m.Id == cg.Id);
                        if (_g == null)
                        {
                            groups.Add(cg);
                            return;
                        }
                        if (cg.Posts == null)
                        {
                            return;
                        }
                        if (_g.Posts != null)
                        {
                            // The existing posts are copied into a list. Any incoming post whose
                            // Id is already present is skipped, so each Post Id appears once.
                            List<Post> postList = _g.Posts.ToList();
                            foreach (Post p in cg.Posts)
                            {
                                if (postList.Exists(m => m.Id == p.Id))
                                {
                                    continue;
                                }
                                postList.Add(p);
                            }
                            _g.Posts = postList;
                        }
                        else
                        {
                            _g.Posts = cg.Posts;
                        }
                    }));
                    // The parent is appended last, after all of its descendants.
                    groups.Add(g);
                }
                else
                {
                    groups.Add(g);
                }
            }
            return groups;
        }

        //人员列表获取用户的职务  03-14
        public List<User> userPostRelativeGroup(List<User> users)
        {
            // All posts are loaded once, so each user lookup below runs in memory rather than as a
            // query per user.
            List<MELVABEX.Models.Entity.Post> allpostList = MELVABEXAppContext.GetQueryFactory().Query<MELVABEX.Models.Entity.Post>().ToList();
            List<long> ppostidList = new List<long>();
            MemberShip memberShip = MELVABEXSessionManager.Identity();
            users.ForEach(u =>
            {
                // This clears Posts on each user's group. The returned list is the same instance
                // that was passed in, with its users modified.
                u.Group.Posts = null;

                MELVABEX.Models.Entity.Post p = allpostList.FirstOrDefault(m => m.Id == u.PositionId);
                // A user whose PositionId matches no post gets an empty name instead of null.
                u.PositionName = p==null?"":p.Name;
            });

            return users;
        }

        //通用字典读取
        public DictionaryDetail GetDictionaryById(long dictionaryId)
        {
            // Only entries under parent 22 are searched. The method returns null when the id is
            // not among them.
            return MELVABEXAppContext.GetQueryFactory().Query<DictionaryDetail>().Where(m => m.Parent.Id == 22 && m.Id == dictionaryId).FirstOrDefault();
        }

        //通用字典线性列表读取
        public List<DictionaryDetail> GetDictionaryListById(List<long> dictionaryIds)
        {
            // The IndexOf check works as a membership test against dictionaryIds.
            return MELVABEXAppContext.GetQueryFactory().Query<DictionaryDetail>().Where(m => m.Parent.Id == 22 && dictionaryIds.IndexOf(m.Id) != -1).ToList<DictionaryDetail>();
        }

        //通用字典树型列表读取!
        [NonAction]
        public List<DictionaryDetail> GetDictionaryListByParentId(long parentId)
        {
            return MELVABEXAppContext.GetQueryFactory().Query<DictionaryDetail>().Where(m => m.Parent.Id == parentId).ToList<DictionaryDetail>();
        }
        [NonAction]
        public List<DictionaryDetail> GetDictionaryListByParentId(List<long> parentIds)
        {
            // Both conditions must hold, so rows come back only when parentIds contains 22. For
            // example, [22, 30] yields the rows under 22, and [30] yields none.
            return MELVABEXAppContext.GetQueryFactory().Query<DictionaryDetail>().Where(m => m.Parent.Id == 22 && parentIds.IndexOf(m.Parent.Id) != -1).ToList<DictionaryDetail>();
        }
        public string GetDictionaryListByParentId(long parentId, bool OnlySeriaJsonString)
        {
            // Each row becomes an {"Id", "Name"} object. JArray.ToString returns indented JSON,
            // and no rows give "[]".
            List<DictionaryDetail> list = MELVABEXAppContext.GetQueryFactory().Query<DictionaryDetail>().Where(m => m.Parent.Id == parentId).ToList<DictionaryDetail>();
            JArray jarray = new JArray();
            list.ForEach(m =>
            {
                JObject jo = new JObject();
                jo.Add("Id", m.Id);
                jo.Add("Name", m.Name);
                jarray.Add(jo);
            });
            return jarray.ToString();
        }

        //获取应聘时间段
        public string GetRecruitItemByPartId(long parentId)
        {
            // This selects Recruit rows whose own Id equals parentId. RecruitName maps to the
            // "Name" key, so the output has the same shape as the dictionary JSON.
            List<Recruit> list = MELVABEXAppContext.GetQueryFactory().Query<Recruit>().Where(m => m.Id == parentId).ToList<Recruit>();
            JArray jarray = new JArray();
            list.ForEach(m =>
            {
                JObject jo = new JObject();
                jo.Add("Id", m.Id);
                jo.Add("Name", m.RecruitName);
                jarray.Add(jo);
            });
            return jarray.ToString();
        }
    }
}
