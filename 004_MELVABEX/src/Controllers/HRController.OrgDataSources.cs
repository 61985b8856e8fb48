/*
 * Serves the JSON endpoints for HR screens: organisation tree nodes, employee and user lists for
 * grids and trees, single-employee detail, and creation and deletion of employee archives. Nearly
 * every action loads whole entity lists through the WebUtil business objects, filters them in
 * memory with LINQ, and projects each match into an anonymous object whose property names are the
 * keys the client reads. The list helpers ToDataSourceResult, ToFastDataSourceResult and
 * ToFastTreeDataSourceResult turn those projections into the response, using the incoming
 * DataSourceRequest. CreateEmployee validates in stages and saves only when every earlier stage
 * has recorded no error. A small JSON creation converter for TreeNode closes the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Web.Mvc;
using System.Web.Security;
using MELVABEX.Utils;
using System.Data;
using MELVABEX.Models.Entity;
using Newtonsoft.Json.Linq;
namespace MELVABEX.Controllers
{
    public partial class HRController : BaseController
    {
        /// <summary>
        /// Returns one level of the organisation tree. With no groupId it returns only the first
        /// group whose ParentId is null, even if there are several such groups. With a groupId it
        /// returns every group whose Parents collection contains that id.
        /// </summary>
        public JsonResult OrgSelect(DataSourceRequest request, long? groupId)
        {
            List<Group> grouptemp = WebUtil.GroupBIZ.FindAll();

            List<Group> gps = new List<Group>();
            if (!groupId.HasValue)
            {
                Group gp = grouptemp.FirstOrDefault(g => g.ParentId == null);
                if (gp != null)
                {
                    gps.Add(gp);
                }
            }
            else
            {
                gps = grouptemp.Where(g => g.Parents != null && g.Parents.Contains(groupId.Value)).ToList();
            }
            // Each node repeats GroupBIZ.FindAll() to count groups whose ParentId equals the
            // node's Id. The icon follows Level: 0 gives icon_com, 1 gives icon_dep, and any other
            // value, for example 2, gives icon_group. IsLeaf is true only when RoleGroup is null
            // or empty and no group has this node as its parent.
            var returnval = gps.ToDataSourceResult(request, g =>
            new
            {
                id = g.Id,
                text = g.Name,
                iconCls = g.Level == 0 ? "icon_com" : g.Level == 1 ? "icon_dep" : "icon_group",
                hasChildren = WebUtil.GroupBIZ.FindAll().Count(gn => gn.ParentId == g.Id) > 0,
                orgid = g.Id,
                organame = g.Name,
                Level = g.Level,
                IsLeaf=(g.RoleGroup==null||g.RoleGroup=="")&&WebUtil.GroupBIZ.FindAll().Count(gn => gn.ParentId == g.Id) ==0,
                RoleGroup = g.RoleGroup
            }
            );
            return Json(returnval);
        }

        /// <summary>
        /// Lists employee archives as a flat data set, optionally narrowed to a group subtree and a
        /// keyword. Every row is mapped into the same anonymous shape.
        /// </summary>
        public JsonResult DataSource(DataSourceRequest request, long? groupId, string keyword)
        {
            List<EmployeeArchive> hrtemp = WebUtil.EmployeeArchiveBIZ.FindAll();
            List<Group> grouptemp = WebUtil.GroupBIZ.FindAll();
            // Keeps employees with no GroupId and drops those whose GroupId is 2, 3, 4 or 5.
            var ret = hrtemp.Where(e => !e.GroupId.HasValue || (e.GroupId.Value != 2 && e.GroupId.Value != 3 && e.GroupId.Value != 4 && e.GroupId.Value != 5));
            List<long> temp = new List<long>();
            // Without a groupId no group filter applies. With one, only employees whose GroupId is
            // among the groups listing groupId in their Parents are kept. Employees with no group
            // are dropped in that case.
            if (groupId.HasValue)
            {
                temp = grouptemp.Where(g => g.Parents != null && g.Parents.Contains(groupId.Value)).Select(g => g.Id).ToList();
                ret = ret.Where(e =>
                {
                    if (e.GroupId.HasValue)
                    {
                        return temp.Contains(e.GroupId.Value);
                    }
                    return false;
                });
            }
            if (!string.IsNullOrWhiteSpace(keyword))
            {
                // The keyword is matched case-sensitively as a substring of Name, IdCard or the
                // string form of HireDate.
                ret = ret.Where(e => e.Name.Contains(keyword) || e.IdCard.Contains(keyword) || e.HireDate.ToString().Contains(keyword));
            }
            // The JsonResult is built directly around a DataSourceResult whose Data holds every
            // filtered row.
            var result = new JsonResult()
            {
                Data = new DataSourceResult()
                {
                    Data = ret.Select(e =>
                     new
                     {
                         id = e.Id,
                         employeeid = e.Id,
                         name = e.Name,
                         idcard = e.IdCard,
                         sex = e.Sex,
                         email = e.Email1,
                         hireddate = e.HireDate.ToString(),
                         termdate = e.TermDate.ToString(),
                         departFullname = e.GroupId.HasValue ? grouptemp.First(g => g.Id == e.GroupId.Value).Parents.Count == 3 ? string.Join(" > ", (from groupid in grouptemp.First(g => g.Id == e.GroupId.Value).Parents select grouptemp.Where(g => g.Id == groupid).Select(g1 => g1.Name).First()).ToList<string>()) : "" : "",
                         departname = e.GroupId.HasValue ? grouptemp.First(g => g.Id == e.GroupId.Value).Name : ""
                     }
                     ).Cast<object>(),
                    Errors = null
                },
                ContentEncoding = null,
                ContentType = null,
            };
            return result;
        }
        /// <summary>
        /// Looks up user accounts by a case-insensitive substring of UserName, since both sides are
        /// lowercased.
        /// </summary>
        public JsonResult UserAccount(string uname, DataSourceRequest request)
        {
            List<User> user = WebUtil.UserBIZ.FindAll();
            uname = uname.ToLower();
            if (user != null && user.Exists(u => u.UserName.ToLower().Contains(uname)))
            {
                // Matching users are projected to uid and name. When nothing matches, an empty
                // object is returned instead of a data source result.
                return Json(user.Where(u => u.UserName.ToLower().Contains(uname)).ToDataSourceResult(request, u => new
                {
                    uid = u.Id,
                    name = u.UserName
                }));
            }
            return Json(new { });
        }
        /// <summary>
        /// Returns one employee's details as a flat key/value dictionary inside a success envelope.
        /// Keys are added only for data that exists, so the client must allow for absent keys.
        /// </summary>
        public JsonResult GetEmp(long id)
        {
            // Starts from an empty JObject so that keys can be added conditionally below.
            var result = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>("{}");
            EmployeeArchive e = WebUtil.EmployeeArchiveBIZ.FindById(id);
            if (e != null)
            {
                result.Add("employeeid", e.Id);
                result.Add("name", e.Name);
                result.Add("idcard", e.IdCard);
                result.Add("sex", e.Sex);
                result.Add("email", e.Email1);
                result.Add("hireddate", e.HireDate.ToString());
                result.Add("termdate", e.TermDate.ToString());
                result.Add("phone1", e.Mobile);
                result.Add("phone2", e.OfficeTel);
                // Rank, post and staff type names are each resolved by a separate FindById call,
                // and each is an empty string when its id is null.
                result.Add("rankname", e.RankId.HasValue ? WebUtil.RankBIZ.FindById(e.RankId).Name : "");
                result.Add("postname", e.PostionId.HasValue ? WebUtil.PostBIZ.FindById(e.PostionId).Name : "");
                result.Add("staffTypeName", e.StaffTypeId.HasValue ? WebUtil.StaffTypeBIZ.FindById(e.StaffTypeId).Name : "");
                // uid is added whenever the linked user exists. account is added only when that
                // user's UserName is not blank.
                User user = WebUtil.UserBIZ.FindById(e.UserId);
                if (user != null)
                {
                    result.Add("uid", user.Id);
                    if (!string.IsNullOrWhiteSpace(user.UserName))
                        result.Add("account", user.UserName);
                }
                // The employee's group is reported as the department. When the department has a
                // parent, that parent's Id and Name are reported as the affiliated organisation.
                Group dept = WebUtil.GroupBIZ.FindById(e.GroupId);
                if (dept != null)
                {
                    result.Add("department", dept.Name);

                    Group company = null;
                    if (dept.ParentId != null)
                    {
                        company = WebUtil.GroupBIZ.FindById(dept.ParentId);
                        result.Add("affiliatedorg", company.Id);
                        result.Add("affiliatedorgname", company.Name);
                    }


                }
            }

            // success is true exactly when the employee was found. When it was not found, content
            // is an empty dictionary.
            return Json(new
            {
                success = e == null ? false : true,
                msg = e == null ? "" : "",
                content = result.ToObject<Dictionary<string, object>>()
            });
        }

        // Post: // HR/CreateEmployee
        public JsonResult CreateEmployee(EmployeeArchive val)
        {
            // Errors are collected in act. Each later stage runs only while act.Success holds, so
            // the first failing stage stops the deeper lookups.
            FormSysActionResult act = new FormSysActionResult();
            EmployeeArchive e = val;
            // depatId stays 0 when the form's group value is missing, empty or the text "null". A
            // value that fails to parse also leaves it 0, because TryParse writes 0 on failure. So
            // group="abc" records both the format error and the empty-department error.
            long depatId = 0;
            if (Request.Form["group"] != null && Request.Form["group"] != "" && Request.Form["group"] != "null")
            {
                if (!long.TryParse(Request.Form["group"], out depatId))
                {
                    act.AddError("HRController", "DataSource", "部门值{0}格式错误！".FormatArgs(Request.Form["group"]));
                }
            }
            if (depatId == 0)
            {
                act.AddError("HRController", "DataSource", "部门不能为空！");
            }
            // The current session user is read here and stamped later as updater and adder.
            User entryUser = MELVABEXSessionManager.Identity().Current;
            if (act.Success)
            {
                // A missing department only records an error. The id and the lookup result are
                // still assigned to the archive.
                Group depart = WebUtil.GroupBIZ.FindById(depatId);
                if (depart == null)
                    act.AddError("UserController", "GetDeptPosts", "没有Id为{0}的部门！".FormatArgs(depatId));
                e.GroupId = depatId;
                e.Group = depart;
                // Like the department, rank, post and staff type ids default to 0 when their form
                // values are absent or "null", and are then looked up by that id.
                long rankId = 0;
                if (Request.Form["rank"] != null && Request.Form["rank"] != "" && Request.Form["rank"] != "null")
                {
                    if (!long.TryParse(Request.Form["rank"], out rankId))
                    {
                        act.AddError("UserController", "GetDeptPosts", "职务值{0}格式错误！".FormatArgs(Request.Form["rank"]));
                    }
                }
                if (act.Success)
                {
                    // When the rank is not found, an error is recorded and RankId becomes null
                    // through the null-conditional.
                    Rank rankVal = WebUtil.RankBIZ.FindById(rankId);
                    if (rankVal == null)
                    {
                        act.AddError("UserController", "GetDeptPosts", "不存在编号为{0}的职务！".FormatArgs(rankId));
                    }
                    e.Rank = rankVal;
                    e.RankId = rankVal?.Id;
                    long postId = 0;
                    // The post and staff type values are parsed together, so one check of
                    // act.Success below covers both format errors.
                    if (Request.Form["post"] != null && Request.Form["post"] != "" && Request.Form["post"] != "null")
                    {
                        if (!long.TryParse(Request.Form["post"], out postId))
                        {
                            act.AddError("UserController", "GetDeptPosts", "职位值{0}格式错误！".FormatArgs(Request.Form["post"]));
                        }
                    }
                    long stafftypeId = 0;
                    if (Request.Form["stafftype"] != null && Request.Form["stafftype"] != "" && Request.Form["stafftype"] != "null")
                    {
                        if (!long.TryParse(Request.Form["stafftype"], out stafftypeId))
                        {
                            act.AddError("UserController", "GetDeptPosts", "岗位类型值{0}格式错误！".FormatArgs(Request.Form["stafftype"]));
                        }
                    }
                    if (act.Success)
                    {
                        Post post = WebUtil.PostBIZ.FindById(postId);
                        if (post == null)
                            act.AddError("UserController", "GetDeptPosts", "没有Id为{0}的职位！".FormatArgs(postId));
                        else if (post.Rank == null || post.Rank.Id != rankId)
                        {
                            act.AddError("UserController", "GetDeptPosts", "指定的职位{0}无效！职位{0}不属于职务{1}！".FormatArgs(post.Name, rankVal.Name));
                        }
                        e.Post = post;
                        e.PostionId = post?.Id;
                        StaffType stafftype = WebUtil.StaffTypeBIZ.FindById(stafftypeId);
                        if (stafftype == null)
                            act.AddError("UserController", "GetDeptPosts", "没有Id为{0}的岗位类型！".FormatArgs(stafftypeId));
                        e.StaffType = stafftype;
                        e.StaffTypeId = stafftype?.Id;
                        long userId = 0;
                        // userId is required. A missing or non-numeric form value fails TryParse
                        // and records an error, and the account lookup is skipped.
                        if (!long.TryParse(Request.Form["userId"], out userId))
                        {
                            act.AddError("UserController", "GetDeptPosts", "没有Id为{0}的用户！".FormatArgs(userId));
                        }
                        else
                        {
                            User user = WebUtil.UserBIZ.FindById(userId);
                            if (user == null)
                                act.AddError("UserController", "GetDeptPosts", "没有Id为{0}的用户！".FormatArgs(userId));
                            // One user account may own only one archive. If any existing archive
                            // already has this UserId, an error is recorded. The new archive is
                            // also added to the user's EmployeeArchives collection.
                            if (userId != 0)
                            {
                                if (WebUtil.EmployeeArchiveBIZ.FindAll().Count(e1 => e1.UserId == userId) > 0)
                                {
                                    act.AddError("UserController", "GetDeptPosts", "User账户{0}已经绑定了用户档案！".FormatArgs(user.UserName));
                                }
                                user.EmployeeArchives.Add(e);
                            }
                            e.UserId = user.Id;
                        }
                        // Update and creation stamps both use the current session user and the
                        // local DateTime.Now.
                        e.UpdaterId = entryUser.Id;
                        e.UpdateTime = DateTime.Now;
                        e.AddBy = entryUser;
                        e.AddTime = DateTime.Now;
                        // The new archive takes its Acl from the department it is placed in.
                        e.Acl = depart.Acl;
                        // Persisting happens only when no stage recorded an error. Until then the
                        // archive and the user's collection are changed only in memory.
                        if (act.Success)
                        {
                            WebUtil.EmployeeArchiveBIZ.SaveOrUpdate(e);
                        }
                    }
                }
            }

            // msg is act.ToString(), which carries the collected error messages back to the
            // client.
            return Json(new
            {
                success = act.Success,
                msg = act.ToString()
            });
        }

        // Post: //HRController/DeleteEmployee
        public JsonResult DeleteEmployee(long empid)
        {
            // An empid of 0 is rejected before any lookup.
            FormSysActionResult act = new FormSysActionResult();
            if (empid == 0)
                act.AddError("HRController", "DataSource", "要删除的id必须指定，并且大于0！");
            User user = MELVABEXSessionManager.Identity().Current;

            if (act.Success)
            {
                // The archive must exist. Deletion goes through the batch Deletes call with a
                // one-element array.
                EmployeeArchive existEmp = WebUtil.EmployeeArchiveBIZ.FindById(empid);
                if (existEmp == null)
                    act.AddError("SalarySetController", "DeleteSalary", "不存在id为{0}的职工档案！".FormatArgs(empid));
                if (act.Success)
                {
                    WebUtil.EmployeeArchiveBIZ.Deletes(new EmployeeArchive[] { existEmp });
                }
            }
            return Json(new
            {
                success = act.Success,
                msg = act.ToString()
            });
        }

        /// <summary>
        /// Returns an employee's Email1. success is always true, and email is an empty string when
        /// no employee has the id.
        /// </summary>
        public JsonResult GetEmail(long id)
        {
            User user = MELVABEXSessionManager.Identity().Current;
            string msg = "";
            EmployeeArchive emp = WebUtil.EmployeeArchiveBIZ.FindById(id);
            if (emp != null)
            {
                msg = emp.Email1;
            }
            return Json(new
            {
                success = true,
                email = msg
            });
        }

        /// <summary>
        /// An id of exactly 0 lists every user. Any other value, including null, is passed to
        /// FastFindWhere on the Id column.
        /// </summary>
        public JsonResult GetDetail(DataSourceRequest request, long? id)
        {
            IFastDataSourceResult result = id.HasValue && id == 0 ? WebUtil.UserBIZ.FindAll().ToFastDataSourceResult(request) : WebUtil.UserBIZ.FastFindWhere("Id", id).ToFastDataSourceResult(request);
            return Json(result);
        }
        /// <summary>
        /// A null or empty keyword returns all groups. Otherwise a group matches when its Name or
        /// Path contains the keyword, case-sensitively. Only id, name and path are returned.
        /// </summary>
        public JsonResult GetDepts(DataSourceRequest request, string keyword)
        {
            IFastDataSourceResult result = WebUtil.GroupBIZ.FindAll().Where(g => keyword == null || keyword.Equals("") || g.Name.Contains(keyword) || g.Path.Contains(keyword))
                .ToFastDataSourceResult(request, g =>
                    new
                    {
                        id = g.Id,
                        name = g.Name,
                        path = g.Path
                    }
                );
            return Json(result);
        }

        /// <summary>
        /// Feeds the dialog that assigns users to departments. A nodeid of 0 returns an empty list.
        /// </summary>
        public JsonResult DeptAssignUserDataSource(DataSourceRequest request, int level, long id, string keyword, long nodeid)
        {
            List<User> user = WebUtil.UserBIZ.FindAll();
            IEnumerable<MO_LRU_DeptAssignUser> memberShip = new List<MO_LRU_DeptAssignUser>();
            MemberShip mem = MELVABEXSessionManager.Identity();
            if (nodeid != 0)
            {
                // Level 0 lists users that have no employee archives or no group. Level 1 lists
                // users whose group Id equals nodeid, optionally narrowed by a case-sensitive
                // UserName keyword. Any other level leaves the list empty.
                if (level == 0)
                {
                    {
                        user = user.Where(u => u.EmployeeArchives.Count == 0 || u.Group == null).ToList();
                    }
                    memberShip = user.ToDataSourceResult(request, u => new MO_LRU_DeptAssignUser(u, null));
                }
                else if (level == 1)
                {
                    memberShip = WebUtil.UserBIZ.FindAll().Where(m => m.Group != null && m.Group.Id == nodeid
                        && (string.IsNullOrEmpty(keyword)
                        || m.UserName.Contains(keyword)
                        ))
                        .ToDataSourceResult(request, m => new MO_LRU_DeptAssignUser(m, new { IsActivated = m.IsAvailable }));
                }
            }
            // Guarantees the response is a list even if the conversion returned null.
            if (memberShip == null)
            {
                memberShip = new List<MO_LRU_DeptAssignUser>();
            }
            return Json(memberShip);
        }
        /// <summary>
        /// A null or whitespace keyword returns every user. Otherwise the keyword must be a
        /// case-sensitive substring of UserName.
        /// </summary>
        public JsonResult SearchUsers(DataSourceRequest request, string keyword)
        {
            List<User> user = WebUtil.UserBIZ.FindAll();
            if (!string.IsNullOrWhiteSpace(keyword))
                user = user.Where(u => u.UserName.Contains(keyword)).ToList();
            return Json(user.ToFastDataSourceResult(request, u => new MO_LRU_DeptAssignUser(u, null)));
        }
        /// <summary>
        /// Overload that adds a post filter and returns a tree data source. The group and keyword
        /// filters work as in the three-argument version.
        /// </summary>
        public JsonResult DataSource(DataSourceRequest request, long? groupId, long? postId, string keyword)
        {
            FormSysActionResult act = new FormSysActionResult();
            List<EmployeeArchive> hrtemp = WebUtil.EmployeeArchiveBIZ.FindAll();
            List<Group> grouptemp = WebUtil.GroupBIZ.FindAll();
            List<Post> posttemp = WebUtil.PostBIZ.FindAll();
            // Written as a negation, but it keeps the same rows as the group exclusion in the
            // other DataSource overload.
            var ret = hrtemp.Where(e => !(e.GroupId.HasValue && (e.GroupId.Value == 2 || e.GroupId.Value == 3 || e.GroupId.Value == 4 || e.GroupId.Value == 5)));
            List<long> temp = new List<long>();
            if (groupId.HasValue)
            {
                temp = grouptemp.Where(g => g.Parents != null && g.Parents.Contains(groupId.Value)).Select(g => g.Id).ToList();
                ret = ret.Where(e =>
                {
                    if (e.GroupId.HasValue)
                    {
                        return temp.Contains(e.GroupId.Value);
                    }
                    return false;
                });
            }
            if (postId.HasValue)
            {
                // With a postId, only employees whose PostionId equals it are kept. Employees
                // without a post are dropped.
                ret = ret.Where(e =>
                {
                    if (e.PostionId.HasValue)
                    {
                        return e.PostionId == postId;
                    }
                    return false;
                });
            }
            if (!string.IsNullOrWhiteSpace(keyword))
            {
                ret = ret.Where(e => e.Name.Contains(keyword) || e.IdCard.Contains(keyword) || e.HireDate.ToString().Contains(keyword));
            }

            if (act.Success)
            {
                // Rows are built with Id and UserId as the two key selectors the tree conversion
                // takes. Rank, post, staff type and department names come from the navigation
                // properties rather than separate lookups.
                TreeNodeDataSourceResult result = ret.ToFastTreeDataSourceResult(request, e => e.Id, e => e.UserId,
                        e => new
                        {
                            id = e.Id,
                            userid = e.UserId,
                            employeeid = e.Id,
                            name = e.Name,
                            idcard = e.IdCard,
                            sex = e.Sex,
                            email = e.Email1,
                            hireddate = e.HireDate.ToString(),
                            termdate = e.TermDate.ToString(),
                            departFullname = e.GroupId.HasValue && e.Group.Parents.Count == 3 ? string.Join(" > ", (from groupid in e.Group.Parents select grouptemp.Where(g => g.Id == groupid).Select(g1 => g1.Name).First()).ToList<string>()) : "",
                            departname = e.Group != null ? e.Group.Name : "",
                            phone1 = e.Mobile,
                            phone2 = e.OfficeTel,
                            rankname = e.Rank != null ? e.Rank.Name : "",
                            postname = e.Post != null ? e.Post.Name : "",
                            staffTypeName = e.StaffType != null ? e.StaffType.Name : ""
                        }
                    );
            return Json(result);
            }
            else
            {
                return Json(new DataSourceResult());
            }

        }

        /// <summary>
        /// Same group and post filters as the tree DataSource overload, with a wider keyword search
        /// over more fields.
        /// </summary>
        public JsonResult EmployeeDataSource(DataSourceRequest request, long? groupId, long? postId, string keyword)
        {
            List<EmployeeArchive> hrtemp = WebUtil.EmployeeArchiveBIZ.FindAll();
            List<Group> grouptemp = WebUtil.GroupBIZ.FindAll();
            List<Post> posttemp = WebUtil.PostBIZ.FindAll();
            var ret = hrtemp.Where(e => !e.GroupId.HasValue || (e.GroupId.Value != 2 && e.GroupId.Value != 3 && e.GroupId.Value != 4 && e.GroupId.Value != 5));
            List<long> temp = new List<long>();
            if (groupId.HasValue)
            {
                temp = grouptemp.Where(g => g.Parents != null && g.Parents.Contains(groupId.Value)).Select(g => g.Id).ToList();
                ret = ret.Where(e =>
                {
                    if (e.GroupId.HasValue)
                    {
                        return temp.Contains(e.GroupId.Value);
                    }
                    return false;
                });
            }
            if (postId.HasValue)
            {
                ret = ret.Where(e =>
                {
                    if (e.PostionId.HasValue)
                    {
                        return e.PostionId == postId;
                    }
                    return false;
                });
            }
            // The check uses IsNullOrEmpty, so a whitespace-only keyword still filters.
            if (!string.IsNullOrEmpty(keyword))
            {
                string str = keyword.ToLower(); ;
                // The lowercased keyword is compared with the lowercased Name, group name and post
                // name. IdCard, Mobile and OfficeTel are compared as stored. HireDate is compared
                // with the original keyword. The id test is reversed: the keyword must contain the
                // employee's Id. So "1203" matches ids 1, 2, 3, 12, 20, 120, 203 and 1203.
                ret = ret.Where(e => (e.Name.ToLower().Contains(str) || (e.IdCard != null ? e.IdCard.Contains(str) : false) || e.HireDate.ToString().ToLower().Contains(keyword) || str.Contains(e.Id.ToString()) || (e.GroupId.HasValue ? grouptemp.Any(g => g.Id == e.GroupId.Value && g.Name.ToLower().Contains(str)) : false) || (e.PostionId.HasValue ? posttemp.Any(p => p.Id == e.PostionId.Value && p.Name.ToLower().Contains(str)) : false) || (e.Mobile != null ? e.Mobile.Contains(str) : false) || (e.OfficeTel != null ? e.OfficeTel.Contains(str) : false)));
            }
            // The rows use the same shape as the tree DataSource overload, so clients can read
            // either endpoint's output the same way.
            var rests = ret.ToFastTreeDataSourceResult(request, e => e.Id, e => e.UserId,
                        e => new
                        {
                            id = e.Id,
                            userid = e.UserId,
                            employeeid = e.Id,
                            name = e.Name,
                            idcard = e.IdCard,
                            sex = e.Sex,
                            email = e.Email1,
                            hireddate = e.HireDate.ToString(),
                            termdate = e.TermDate.ToString(),
                            departFullname = e.GroupId.HasValue && e.Group.Parents.Count == 3 ? string.Join(" > ", (from groupid in e.Group.Parents select grouptemp.Where(g => g.Id == groupid).Select(g1 => g1.Name).First()).ToList<string>()) : "",
                            departname = e.Group != null ? e.Group.Name : "",
                            phone1 = e.Mobile,
                            phone2 = e.OfficeTel,
                            rankname = e.Rank != null ? e.Rank.Name : "",
                            postname = e.Post != null ? e.Post.Name : "",
                            staffTypeName = e.StaffType != null ? e.StaffType.Name : ""
                        }
                    );
            return Json(rests);
        }
    }
    /// <summary>
    /// Creation converter for TreeNode. When the target type is List&lt;Group&gt;, it returns the
    /// first creation argument instead of building a new object.
    /// </summary>
    public class MyTreeNodeConverter : MELVABEX.Utils.JsonCreationConverter<TreeNode>
    {
        public override TreeNode Create(Type objectType, object[] args)
        {
            // 默认就是TreeNode
            if (objectType == typeof(System.Collections.Generic.List<Group>))
            {
                // Casts args[0] to TreeNode directly, so that argument must already be a TreeNode.
                return (TreeNode)args[0];
            }
            // Every other target type falls back to the base converter's creation logic.
            return base.Create(objectType, args);
        }
    }
}
