// Written for SettingsController.MembersPostsRoles: the member, post and role services, their queries and results, over the application's query factory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Brivenex.QDF.IDAL;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using NHibernate;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
    public class MemberQuery { public List<User> emptemp { get; set; } public string Name { get; set; } }
    public class PostQuery { public string Name { get; set; } }
    public class RoleQuery { public string Name { get; set; } public string RoleName { get; set; } }
    public class AutoRoleQuery { }
    public class RoleAuthQuery { public long RoleId { get; set; } }
    public class Result : SysActionResult { }
    public class RoleAuth { public Power Power { get; set; } }
    public class Power { public long Id { get; set; } public string Name { get; set; } }
    public class Member { }

    public static class PowerConstant
    {
        public const long Settings_Role_Add = 9050002L;
        public const long Settings_Role_Edit = 9050003L;
    }

    public static class SiteLocalize
    {
        public const string MELVABEX_Settings_Member_NotFind = "MELVABEX_Settings_Member_NotFind";
        public const string MELVABEX_Settings_Post_NotFind = "MELVABEX_Settings_Post_NotFind";
        public const string MELVABEX_Settings_Post_CantDel = "MELVABEX_Settings_Post_CantDel";
        public const string MELVABEX_Settings_Post_CantUp = "MELVABEX_Settings_Post_CantUp";
        public const string MELVABEX_Settings_Role_NotFind = "MELVABEX_Settings_Role_NotFind";
        public const string MELVABEX_Settings_Role_CantBuildIn = "MELVABEX_Settings_Role_CantBuildIn";
        public const string MELVABEX_Settings_Role_InUse = "MELVABEX_Settings_Role_InUse";
    }

    public static class HHChineseAdapter
    {
        public static string GetAreaName(string name) { return (name ?? "").Trim(); }
    }

    public static class ServiceResultExtensions
    {
        public static ActionResult SimpleResult(this User user, object data) { return new SysActionResult(data) { Result = user != null }; }
    }

    public class MemberMgrModel
    {
        public MemberMgrModel(long? userId)
        {
            var user = userId.HasValue ? MELVABEXAppContext.GetQueryFactory().Query<User>().FirstOrDefault(u => u.Id == userId.Value) : null;
            Id = user != null ? user.Id : 0; UserName = user != null ? user.UserName : null; FullName = user != null ? user.FullName : null;
        }
        public long Id { get; set; }
        public string UserName { get; set; }
        public string FullName { get; set; }
    }

    public class RoleModel
    {
        public RoleModel() { }
        public RoleModel(long? id)
        {
            var role = id.HasValue ? MELVABEXAppContext.GetQueryFactory().Query<Role>().FirstOrDefault(r => r.Id == id.Value) : null;
            Id = role != null ? role.Id : 0; Name = role != null ? role.Name : null;
        }
        public long Id { get; set; }
        public string Name { get; set; }
    }

    public class MemberPhotoModel
    {
        public ActionResult Save()
        {
            var files = HttpContext.Current.Request.Files;
            var user = MELVABEXSessionManager.Identity().Current;
            if (files.Count == 0 || user == null) return MELVABEX.Business.BusinessMessage.AF("file");
            string name = "/Uploads/" + user.Id + "_" + DateTime.Now.Ticks + System.IO.Path.GetExtension(files[0].FileName);
            files[0].SaveAs(HttpContext.Current.Server.MapPath("~" + name));
            var factory = MELVABEXAppContext.GetQueryFactory();
            var stored = factory.Query<User>().First(u => u.Id == user.Id);
            stored.Picture = name;
            factory.NRepository.SaveOrUpdate(stored);
            return new SysActionResult(name) { Result = true };
        }
    }

    public interface IMemberService
    {
        List<User> SelectRealMembers();
        List<User> SelectMembers(MemberQuery m, int? page, int? rows, string sort, string order);
        int SelectMembersCount(MemberQuery m);
        User SaveMember(User m, long postId, long supervisorId);
        User SelectMemberById(long id);
        void RemoveMember(long id);
        ActionResult ImportMembers();
        ActionResult SaveMemberNote(long userId, string note);
    }

    public interface IPostService
    {
        List<Post> SelectPosts(PostQuery q, int? page, int? rows);
        List<Post> SelectPostsOrdered(List<Post> posts);
        Post SavePost(Post p);
        Post SelectPost(long? id);
        ActionResult RemovePostByToken(string token, long? id);
    }

    public interface IRoleService
    {
        Role SaveRole(Role role);
        Role SelectRole(long? id);
        bool CheckRoleHasUser(long? id);
        ActionResult RemoveRoleByToken(string token, long? id);
        Group SelectGroupByName(string name);
        IQuery QueryRoleAll(RoleQuery r);
        List<Role> SelectFilteredRolesByQueryOrGroup(Group group, IQuery q, int? page, int? rows, string sort, string order);
        IQuery QueryRoleByOrder(AutoRoleQuery a);
        IList<Role> AllRoles();
        List<RoleAuth> SelectRoleAuthByRoleId(long id);
        ActionResult SaveRoleAuth(long id, List<RoleAuth> oldAuths, List<long> auths);
        List<RoleAuth> SelectRoleAuth(RoleAuthQuery q, int? page, int? rows);
        List<Power> SelectPowers();
        ActionResult SelectPowers(List<long> auths, long? id);
        List<Role> SelectWorkAppointment();
    }

    public static class WebContextManager
    {
        public static T GetService<T>() where T : class
        {
            if (typeof(T) == typeof(IMemberService)) return new SettingsServices() as T;
            if (typeof(T) == typeof(IPostService)) return new SettingsServices() as T;
            if (typeof(T) == typeof(IRoleService)) return new SettingsServices() as T;
            throw new NotSupportedException();
        }
    }

    public class SettingsServices : IMemberService, IPostService, IRoleService
    {
        readonly ICBCRMQueryFactory factory = MELVABEXAppContext.GetQueryFactory();
        ISession Session { get { return ((Repository)factory.NRepository).SessionFactory.GetCurrentSession(); } }
        static ActionResult Done() { return MELVABEX.Business.BusinessMessage.BMSuccess; }

        public List<User> SelectRealMembers() { return factory.Query<User>().Where(u => !u.InRecycleBin).ToList(); }
        IQueryable<User> Members(MemberQuery m)
        {
            var q = factory.Query<User>().Where(u => !u.InRecycleBin);
            if (m != null && !string.IsNullOrEmpty(m.Name)) q = q.Where(u => u.FullName.Contains(m.Name) || u.UserName.Contains(m.Name));
            return q;
        }
        public List<User> SelectMembers(MemberQuery m, int? page, int? rows, string sort, string order)
        {
            int size = rows ?? 20;
            return Members(m).OrderBy(u => u.Id).Skip(((page ?? 1) - 1) * size).Take(size).ToList();
        }
        public int SelectMembersCount(MemberQuery m) { return Members(m).Count(); }
        public User SaveMember(User m, long postId, long supervisorId)
        {
            if (postId > 0) { m.PositionId = postId; var post = SelectPost(postId); if (post != null) m.PositionName = post.Name; }
            if (supervisorId > 0) m.Parent = SelectMemberById(supervisorId);
            factory.NRepository.SaveOrUpdate(m);
            return m;
        }
        public User SelectMemberById(long id) { return factory.Query<User>().FirstOrDefault(u => u.Id == id); }
        public void RemoveMember(long id) { var u = SelectMemberById(id); u.InRecycleBin = true; factory.NRepository.SaveOrUpdate(u); }
        public ActionResult ImportMembers() { throw new NotSupportedException(); }
        public ActionResult SaveMemberNote(long userId, string note) { throw new NotSupportedException(); }

        public List<Post> SelectPosts(PostQuery q, int? page, int? rows)
        {
            var posts = factory.Query<Post>().Where(p => !p.InRecycleBin);
            if (q != null && !string.IsNullOrEmpty(q.Name)) posts = posts.Where(p => p.Name.Contains(q.Name));
            int size = rows ?? 1000;
            return posts.OrderBy(p => p.Id).Skip(((page ?? 1) - 1) * size).Take(size).ToList();
        }
        public List<Post> SelectPostsOrdered(List<Post> posts) { return posts.OrderBy(p => p.Sort).ThenBy(p => p.Id).ToList(); }
        public Post SavePost(Post p) { factory.NRepository.SaveOrUpdate(p); return p; }
        public Post SelectPost(long? id) { return id.HasValue ? factory.Query<Post>().FirstOrDefault(p => p.Id == id.Value) : null; }
        public ActionResult RemovePostByToken(string token, long? id) { var p = SelectPost(id); if (p != null) p.Del(); return Done(); }

        public Role SaveRole(Role role) { factory.NRepository.SaveOrUpdate(role); return role; }
        public Role SelectRole(long? id) { return id.HasValue ? factory.Query<Role>().FirstOrDefault(r => r.Id == id.Value) : null; }
        public bool CheckRoleHasUser(long? id) { return factory.Query<User>().Where(u => !u.InRecycleBin && u.Role.Id == id.Value).Count() > 0; }
        public ActionResult RemoveRoleByToken(string token, long? id) { factory.NRepository.Delete(SelectRole(id)); return Done(); }
        public Group SelectGroupByName(string name) { return factory.Query<Group>().FirstOrDefault(g => g.Name == name); }
        public IQuery QueryRoleAll(RoleQuery r)
        {
            string name = r != null ? (r.RoleName ?? r.Name) : null;
            if (string.IsNullOrEmpty(name) || name == "undefined") return Session.CreateQuery("from Role r where r.InRecycleBin = false order by r.Id");
            return Session.CreateQuery("from Role r where r.InRecycleBin = false and r.Name like :name order by r.Id").SetParameter("name", "%" + name + "%");
        }
        public List<Role> SelectFilteredRolesByQueryOrGroup(Group group, IQuery q, int? page, int? rows, string sort, string order)
        {
            if (rows.HasValue) q.SetFirstResult(((page ?? 1) - 1) * rows.Value).SetMaxResults(rows.Value);
            return q.List<Role>().ToList();
        }
        public IQuery QueryRoleByOrder(AutoRoleQuery a) { return Session.CreateQuery("from Role r where r.InRecycleBin = false order by r.Id"); }
        public IList<Role> AllRoles() { return factory.Query<Role>().Where(r => !r.InRecycleBin).ToList(); }
        List<RoleAuth> Auths(long roleId)
        {
            var powers = SelectPowers();
            return factory.Query<RoleAuths>().Where(a => a.Role == roleId).ToList()
                .Select(a => new RoleAuth { Power = powers.FirstOrDefault(p => p.Id == a.Auth) ?? new Power { Id = a.Auth } }).ToList();
        }
        public List<RoleAuth> SelectRoleAuthByRoleId(long id) { return Auths(id); }
        public ActionResult SaveRoleAuth(long id, List<RoleAuth> oldAuths, List<long> auths)
        {
            var role = SelectRole(id);
            if (role == null) return MELVABEX.Business.BusinessMessage.NF(SiteLocalize.MELVABEX_Settings_Role_NotFind);
            role.SetRoleAuthorize(auths.Select(a => new RoleAuths { Role = id, Auth = a }).ToList());
            return Done();
        }
        public List<RoleAuth> SelectRoleAuth(RoleAuthQuery q, int? page, int? rows) { return Auths(q != null ? q.RoleId : 0); }
        public List<Power> SelectPowers() { return factory.NRepository.Find<Base_Action>("from Base_Action", new Dictionary<string, object>()).ToList().Select(a => new Power { Id = a.Id, Name = a.ActionName }).ToList(); }
        public ActionResult SelectPowers(List<long> auths, long? id)
        {
            var granted = id.HasValue ? Auths(id.Value).Select(a => a.Power.Id).ToList() : auths;
            return new SysActionResult(SelectPowers().Where(p => granted.Contains(p.Id)).ToList()) { Result = true };
        }
        public List<Role> SelectWorkAppointment() { return AllRoles().Where(r => r.IsAvailable).ToList(); }
    }

    public partial class SettingsController
    {
        private ActionResult ServiceView(Func<ActionResult> view) { return view(); }
        private ActionResult ServiceReturn<T>(Func<T> model) { return new SysActionResult(model()) { Result = true }; }
        private ActionResult Result(object data) { return data as ActionResult ?? new SysActionResult(data) { Result = true }; }
        private JObject Represent(object entity) { return new SysActionResult().Represent(entity); }
        private bool HasAuthorize(long resourceId, long data, AuthCheckBehavior behavior) { return MemberShip.GetMemberShip().HasAuthorize(resourceId, data, behavior); }
        private object ParseEntity(object entity, SysActionResult act)
        {
            foreach (var prop in entity.GetType().GetProperties().Where(p => p.CanWrite && Request.Form[p.Name] != null))
            {
                var args = new ParsePropEventArgs(entity, null, Request.Form[prop.Name], prop.Name, prop);
                act.ParseRequestProp(args);
                if (args.Handled || args.Val == null) continue;
                var type = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                if (type.IsPrimitive || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime))
                    prop.SetValue(entity, Convert.ChangeType(args.Val, type));
            }
            return entity;
        }
    }
}

namespace MELVABEX.Business
{
    public static class BusinessMessage
    {
        public static ActionResult BMSuccess { get { return new SysActionResult { Result = true }; } }
        public static ActionResult BM028(string message) { return new SysActionResult { Result = false, Code = "BM028", Message = message }; }
        public static ActionResult NF(string message) { return new SysActionResult { Result = false, Code = "NF", Message = message }; }
        public static ActionResult AF(string message) { return new SysActionResult { Result = false, Code = "AF", Message = message }; }
    }
}
