// Written for SettingsController.UserAccounts from its calls: its result, the session's user and the user, role, post, department, category, archive, remind and attention services.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    public partial class SettingsController
    {
        private SettingsUserContext UserContext { get { return new SettingsUserContext(); } }
        private SettingsUserService UserService { get { return new SettingsUserService(); } }
        private SettingsEntityService<Role> RoleService { get { return new SettingsEntityService<Role>(); } }
        private SettingsEntityService<Post> PostService { get { return new SettingsEntityService<Post>(); } }
        private SettingsEntityService<Group> DepartmentService { get { return new SettingsEntityService<Group>(); } }
        private SettingsEntityService<Category> CategoryService { get { return new SettingsEntityService<Category>(); } }
        private EmployeeArchiveList EmployeeArchiveService { get { return new EmployeeArchiveList(); } }
        private PageRemindList PageRemindService { get { return new PageRemindList(); } }
        private AttentionFriendList AttentionFriendService { get { return new AttentionFriendList(); } }

        /// <summary>What the operation log tells of an added user: its login name.</summary>
        private string GetLogContent(User user) { return user.UserName; }

        /// <summary>No file tells which community a cleaner's work area belongs to: answers the program's error.</summary>
        private void ValidateCommunityBelong(long workAreaCode) { throw new NotSupportedException(); }
    }

    public enum OperationResultType { Success, Error }

    public enum PageReminds { myInfo }

    /// <summary>A role of the cleaners; the program stores none, so no role read is one.</summary>
    public class R_CleanerRole : Role { }

    public class U_DisableFoType1<T>
    {
        public string Ids { get; set; }
        public bool Status { get; set; }
    }

    /// <summary>The result of a service call: its type, message and data; Data is written through the OnParseEntity handlers, each entity as its plain values.</summary>
    public class OperationResult
    {
        private readonly object data;

        public OperationResult() { }

        public OperationResult(OperationResultType type, string message, object data = null)
        {
            ResultType = type;
            Message = message;
            this.data = data;
        }

        public static OperationResult SaveSuccessResult { get { return new OperationResult(OperationResultType.Success, ""); } }
        public static OperationResult PermissionIllegalResult { get { return new OperationResult(OperationResultType.Error, ""); } }

        public OperationResultType ResultType { get; set; }
        public string Message { get; set; }
        [ScriptIgnore]
        public object Tag { get; set; }
        public event EventHandler<ParseEntityEventArgs> OnParseEntity;

        public object Data
        {
            get
            {
                if (data == null || data is string) return data;
                var list = data as IEnumerable;
                return list != null ? (object)list.Cast<object>().Select(Plain).ToList() : Plain(data);
            }
        }

        private object Plain(object entity)
        {
            if (OnParseEntity != null) OnParseEntity(this, new ParseEntityEventArgs(entity, null, null, null));
            var values = new Dictionary<string, object>();
            foreach (var p in entity.GetType().GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && IsPlain(p.PropertyType)))
                values[p.Name] = p.GetValue(entity);
            foreach (var f in entity.GetType().GetFields().Where(f => IsPlain(f.FieldType)))
                values[f.Name] = f.GetValue(entity);
            return values;
        }

        private static bool IsPlain(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid);
        }
    }

    /// <summary>The signed-in member's stored user; the system user is the one who works it.</summary>
    public class SettingsUserContext
    {
        public User CurrentUser
        {
            get
            {
                var member = MELVABEXSessionManager.Identity(null);
                return member == null || member.Current == null ? null : new EntityBiz<User>().FindById(member.Current.Id);
            }
        }

        public User GetSysUser() { return CurrentUser; }
    }

    /// <summary>The records of T outside the recycle bin, filtered; one record by id.</summary>
    public class SettingsEntityService<T> where T : Basic<long>
    {
        public List<T> GetList() { return new EntityBiz<T>().FindAll(); }
        public List<T> GetList(Func<T, bool> predicate) { return GetList().Where(predicate).ToList(); }
        public List<TE> GetList<TE>(Func<TE, bool> predicate) where TE : Basic<long> { return new EntityBiz<TE>().FindAll().Where(predicate).ToList(); }
        public List<T> GetAll() { return GetList(); }
        public T Get(long? id) { return new EntityBiz<T>().FindById(id); }
    }

    /// <summary>The users: checked, added with their roles, edited, moved to the recycle bin, enabled or disabled, taken out of the address book.</summary>
    public class SettingsUserService : SettingsEntityService<User>
    {
        public bool Exists(Func<User, bool> predicate) { return GetList(predicate).Count > 0; }

        public User CheckUserPassValid() { return new SettingsUserContext().CurrentUser; }

        public int CheckUserName(string userName)
        {
            var ids = GetList(u => u.UserName == userName).Select(u => u.Id).ToList();
            return ids.Count == 0 ? 0 : (int)ids.Max();
        }

        public OperationResult GetListForUserOrPhone(string userName, string phone)
        {
            return new OperationResult(OperationResultType.Success, "", GetList(u => u.UserName == userName || (!string.IsNullOrEmpty(phone) && (u.Phone == phone || u.Mobile == phone))));
        }

        public OperationResult Insert(User model, IList<long> roleIds, User by = null)
        {
            model.Id = 0;
            SetRoles(model, roleIds);
            model.AddBy = by;
            model.AddTime = DateTime.Now;
            new EntityBiz<User>().SaveOrUpdate(model);
            return new OperationResult(OperationResultType.Success, "", model) { Tag = new List<User> { model } };
        }

        public OperationResult Update(User model, IList<long> roleIds, long? groupId)
        {
            var stored = Get(model.Id);
            if (stored == null) return new OperationResult(OperationResultType.Error, "");
            stored.UserName = model.UserName ?? stored.UserName;
            stored.FullName = model.FullName ?? stored.FullName;
            stored.Phone = model.Phone ?? stored.Phone;
            stored.Mobile = model.Mobile ?? stored.Mobile;
            stored.Email = model.Email ?? stored.Email;
            stored.WorkAreaCode = model.WorkAreaCode ?? stored.WorkAreaCode;
            stored.PositionId = model.PositionId ?? stored.PositionId;
            stored.MasterRole = model.MasterRole ?? stored.MasterRole;
            stored.Password = model.Password == null || model.Password == stored.Password ? stored.Password : MELVABEX.Utility.CommonMethod.CombinePassword(stored.UserName, model.Password);
            if (roleIds.Count > 0) SetRoles(stored, roleIds);
            if (groupId.HasValue) stored.Group = new EntityBiz<Group>().FindById(groupId);
            new EntityBiz<User>().SaveOrUpdate(stored);
            if (model.PositionId.HasValue) MELVABEXAppContext.GetQueryFactory().NRepository.Execute(new Dictionary<string, object> { { "id", stored.Id }, { "post", model.PositionId } },
                "DELETE FROM PostUser WHERE UserId = @id", "INSERT INTO PostUser (PostId, UserId) SELECT Id, @id FROM Post WHERE Id = @post");
            return new OperationResult(OperationResultType.Success, "", stored);
        }

        public OperationResult SaveUserInfoSetting(User user, long userId, string userName)
        {
            var stored = GetList(u => u.Id == userId && u.UserName == userName).FirstOrDefault();
            if (stored == null) return OperationResult.PermissionIllegalResult;
            stored.FullName = user.FullName ?? stored.FullName;
            stored.Nick = user.Nick ?? stored.Nick;
            stored.Phone = user.Phone ?? stored.Phone;
            stored.Mobile = user.Mobile ?? stored.Mobile;
            stored.Email = user.Email ?? stored.Email;
            stored.QQ = user.QQ ?? stored.QQ;
            stored.WeChat = user.WeChat ?? stored.WeChat;
            stored.Birthday = user.Birthday ?? stored.Birthday;
            stored.Myinfo = user.Myinfo ?? stored.Myinfo;
            new EntityBiz<User>().SaveOrUpdate(stored);
            return new OperationResult(OperationResultType.Success, "", stored);
        }

        public OperationResult Delete(long id)
        {
            var stored = Get(id);
            if (stored == null) return new OperationResult(OperationResultType.Error, "");
            new EntityBiz<User>().Deletes(new[] { stored });
            return OperationResult.SaveSuccessResult;
        }

        public OperationResult UpdateDisable(U_DisableFoType1<long> req)
        {
            var ids = Ids(req.Ids);
            var users = GetList(u => ids.Contains(u.Id));
            if (users.Count == 0) return new OperationResult(OperationResultType.Error, "");
            users.ForEach(u => { u.IsAvailable = req.Status; new EntityBiz<User>().SaveOrUpdate(u); });
            return new OperationResult(OperationResultType.Success, "", users);
        }

        public OperationResult BatchLeftGroup(string name, string ids)
        {
            var list = Ids(ids);
            new User().SetContact(list, false);
            return new OperationResult(OperationResultType.Success, "", GetList(u => list.Contains(u.Id)));
        }

        private static List<long> Ids(string ids)
        {
            return (ids ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(long.Parse).ToList();
        }

        private static void SetRoles(User user, IList<long> roleIds)
        {
            var roles = new EntityBiz<Role>().FindAll().Where(r => roleIds.Contains(r.Id)).ToList();
            if (user.Roles == null) user.Roles = new List<Role>();
            user.Roles.Clear();
            roles.ForEach(user.Roles.Add);
            user.Role = roles.FirstOrDefault(r => r.Id == user.MasterRole) ?? roles.FirstOrDefault();
        }
    }

    /// <summary>The archives of an organisation.</summary>
    public class EmployeeArchiveList
    {
        public List<EmployeeArchive> GetList(long? organizationId)
        {
            return new EntityBiz<EmployeeArchive>().FindAll().Where(e => e.OrganizationId == organizationId).ToList();
        }
    }

    /// <summary>Whether a user has reminders that lead to the page.</summary>
    public class PageRemindList
    {
        public bool GetRemind(long userId, string page)
        {
            return new EntityBiz<Reminder>().FindAll().Any(r => r.AcceptBy == userId && r.Entry == page);
        }
    }

    /// <summary>The users a user follows: listed, added, removed.</summary>
    public class AttentionFriendList
    {
        public List<AttentionFriend> GetModelList(Func<AttentionFriend, bool> predicate)
        {
            return new EntityBiz<AttentionFriend>().FindAll().Where(predicate).ToList();
        }

        public OperationResult AddAttentionFriend(AttentionFriend model)
        {
            model.IsAttention = true;
            model.AddTime = DateTime.Now;
            new EntityBiz<AttentionFriend>().SaveOrUpdate(model);
            return new OperationResult(OperationResultType.Success, "", model);
        }

        public OperationResult Remove(long userId, long attenUserId)
        {
            var rows = GetModelList(a => a.UserId == userId && a.AttentionFriendUserId == attenUserId);
            if (rows.Count == 0) return new OperationResult(OperationResultType.Error, "");
            var factory = MELVABEXAppContext.GetQueryFactory();
            rows.ForEach(r => factory.Repository.Delete(r));
            factory.Repository.SubmitChange();
            return new OperationResult(OperationResultType.Success, "");
        }
    }

    /// <summary>A new object of TTarget holding the source's same-named values and references (its lists are its own, left empty).</summary>
    public static class AutoMapper<TSource, TTarget> where TTarget : new()
    {
        public static TTarget MapToNewObj(TSource source)
        {
            var target = new TTarget();
            foreach (var p in typeof(TTarget).GetProperties().Where(p => p.CanWrite && (p.PropertyType == typeof(string) || !typeof(IEnumerable).IsAssignableFrom(p.PropertyType))))
            {
                var from = typeof(TSource).GetProperty(p.Name);
                if (from != null && from.CanRead) p.SetValue(target, from.GetValue(source));
            }
            return target;
        }
    }

    /// <summary>Writes a user operation into the action log.</summary>
    public class UserOperateLogManager
    {
        public void AddLog(string content, string remark) { LogHelper.ActionInfo(content, remark); }
    }
}
