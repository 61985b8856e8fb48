/*
 * Lists users for a settings screen and runs bulk disable, restore, delete and remove actions on
 * them. FindUsers narrows the filters and loads the department's users so owner ids can be turned
 * into names. It then builds a paged search through the shared query factory and attaches handlers
 * that add permission flags and owner names to each serialized row. Each bulk action checks a
 * permission code and refuses when the caller's own id is in the list. It then collects the ids
 * that match existing users and hands the requested ids to a UserBatchOperation, reporting a fixed
 * message for small batches and the batch result text for larger ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using MELVABEX.Models;
using Newtonsoft.Json.Linq;
using Spring.Data.NHibernate;

namespace MELVABEX.Controllers
{
    public partial class SettingsController : BaseController
    {
        #region users
        /// <summary>
        /// Query factory shared by every FindUsers overload; each use calls Init on it first. The
        /// setter lets another implementation be assigned in place of the default instance.
        /// </summary>
        public ICBCRMQueryFactory<User, IUsers> userQueryFactory { get; set; } = new CBCRMQueryFactory<User, IUsers>();

        /// <summary>
        /// Entry point for the user list. Filters other than key and status apply only when no real
        /// department is chosen.
        /// </summary>
        public ActionResult FindUsers(long? department, string key, int? type, 
            int? stageId, long? categoryId, int? status, long? owner)
        {
            // Init and SetSearch prepare the shared factory here; the ten-argument overload
            // reached below calls Init on the same instance again before searching.
            ICBCRMQueryFactory factory = this.userQueryFactory;
            factory.Init();
            factory.SetSearch(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(323938));
            // A department counts as chosen when it has a value other than 0 and -1, and then
            // type, stage, category and owner are dropped. For example, department 12 keeps only
            // key and status, while department -1 or 0 passes every filter through.
            if (department.HasValue && department.Value != 0 && -1L != department)
                return FindUsers(false, department, key, null,
                     null, null, status, null, null, 0);
            return FindUsers(false, department, key, type,
                    stageId, categoryId, status, owner, null, 0);
        }
        /// <summary>
        /// Convenience overload that starts at row 0 with no handled-department list.
        /// </summary>
        [NonAction]
        public ActionResult FindUsers(bool inDpt, long? department, string key, 
            int? type, int? stageId, long? categoryId, int? status, long? owner)
        {
            return FindUsers(inDpt, department, key, type,
                stageId, categoryId, status, owner, null, 0);
        }
        [NonAction]
        public ActionResult FindUsers(bool inDpt, long? department, string key, 
            int? type, int? stageId, long? categoryId, 
            int? status, long? owner,List<long> inDptDepart,int start)
        {
            // Loads the users of the department, or all users when none is given. The list is
            // captured by the Owner handler below to turn an owner id into a name.
            IUsers factory = new Users();
            if (department.HasValue)
            {
                factory.SetInDptId(department.Value);
            }
            var users = factory.getList() as List<User>;
            // With more than five users the list is reloaded with a cap covering every row up to
            // the end of the requested page. Using integer division, start 30 gives (30/25+1)*25 =
            // 50 and start 50 gives 75.
            if (users.Count>5)
            {
                factory = new Users();
                if (department.HasValue)
                {
                    factory.SetInDptId(department.Value);
                }
                users = factory.getList(((start/25)+1) * 25) as List<User>;
            }
            List<long> uids = users.Select(u => u.Id).ToList<long>();
            ICBCRMQueryFactory useFactory = this.userQueryFactory;
            useFactory.Init();
            // Page size is fixed at 25, matching the cap above. When inDpt is true the department
            // id is left out of the condition and SetOwnerInDpt carries the owner scope instead;
            // the handled-department list is passed through unchanged.
            SysActionResult UserSearchResult = useFactory.Search(
                UserSearchCondition.Create().SetStart(start).SetLimit(25)
                .SetOwner(owner).SetOwnerInDpt(inDpt)
                .SetCategoryId(categoryId).SetStageId(stageId).SetTypeId(type)
                .SetDepartmentId(inDpt ? null : department)
                .SetStatus((Enums.StatusEnum?)status).SetName(key)
                .SetKeyType(Enums.KeyTypeEnum.Name)
                .SetSort(Sorter.GetDefaultSort())
                .SetNeedOwnerDptInfo(true)
                .SetHandleDpts(inDptDepart));
            // Adds two boolean flags to the JSON object for two specific properties. For the
            // first, both flags come from permission codes 9100011 and 9100004 checked against id
            // 0.
            UserSearchResult.OnParseEntity += new EventHandler<ParseEntityEventArgs>((object sender, ParseEntityEventArgs args) =>
            {
                if (args.PropName.Equals(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(89878)))
                {
                    ((JObject)args.JObject).Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(324016), this.memberShip.HasAuthorize(9100011L, 0, AuthCheckBehavior.Return));
                    ((JObject)args.JObject).Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(19944), this.memberShip.HasAuthorize(9100004L, 0, AuthCheckBehavior.Return));
                }
                if (args.PropName.Equals(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(37638)))
                {
                    // For the second property both flags default to the caller's super-admin
                    // status. When the entity is a Customer with an owner, code 9100011 is checked
                    // against the owner id and 9100004 against the customer id instead. Any other
                    // entity, or a customer without an owner, keeps the super-admin defaults.
                    Customer customer = args.Entity as Customer;
                    bool itemRight = this.memberShip.IsSuperAdmin;
                    bool resetRight = this.memberShip.IsSuperAdmin;
                    if (null != customer && customer.Owner.HasValue)
                    {
                        resetRight = this.memberShip.HasAuthorize(9100011L, customer.Owner.Value, AuthCheckBehavior.Return);
                        itemRight = this.memberShip.HasAuthorize(9100004L, customer.Id, AuthCheckBehavior.Return);
                    }
                    ((JObject)args.JObject).Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(324016), resetRight);
                    ((JObject)args.JObject).Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(19944), itemRight);
                }
            });
            // Property handlers run in subscription order: user fields first, then dictionary
            // lookups for the same search key given to SetSearch in the first overload, then the
            // custom handler below.
            UserSearchResult.OnParseProp += this.OnParseUser("User", null, null);
            UserSearchResult.OnParseProp += this.OnParseDict(useFactory, e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(323938), (List<long>)null);
            UserSearchResult.OnParseProp += new EventHandler<ParsePropEventArgs>((object sender, ParsePropEventArgs args) =>
            {
                string propName = args.PropName;
                // These two properties are only marked handled; this handler adds nothing for
                // them.
                if (propName == e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(281894)
                    || propName == e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(281924))
                {
                    args.Handled = true;
                }
                else if (propName == "Owner")
                {
                    // Owner ids are matched only against the users loaded above. An owner outside
                    // that list gets an empty string rather than null.
                    User user = users.Find(m => m.Id.Equals(args.Val));
                    ((JObject)args.JObject).Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(37394), (JToken)(null == user ? "" : user.FullName));
                }
            });
            return UserSearchResult;
        }

        /// <summary>
        /// Disables users once permission 9100003 is granted; without it, returns AuthRefused with
        /// an empty message.
        /// </summary>
        public ActionResult DelUsers(List<long> deleteIds)
        {
            if (this.memberShip.HasAuthorize(9100003L, 0, AuthCheckBehavior.Return))
            {
                IUsers factory = new Users();
                IList user = factory.getList();
                // Finds the caller in the full user list and stops with a message if the caller's
                // own id is among those to act on.
                if (deleteIds.Contains(user.Cast<User>()
                    .Where<User>(m => m.Id == this.memberShip.Current.Id).ToList().First().Id))
                {
                    return Result(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(324088));
                }
                // Keeps each requested id once, and only if it matches an existing user; for
                // example [4, 4, 9] with no user 9 becomes [4].
                var deleteIdsList = new List<long>();
                foreach (long id in deleteIds)
                {
                    User User = (User)factory.getList().Cast<User>().Where(u => u.Id == id).SingleOrDefault();
                    if (User != null)
                    {
                        if (!deleteIdsList.Contains((long)User.Id))
                        {
                            deleteIdsList.Add((long)User.Id);
                        }
                    }
                }
                factory.SetIds(deleteIdsList);
                // The role passed to Disable is ManagementLevel when the first user the factory
                // returns after SetIds has one of the listed roles. Otherwise, including when that
                // list is empty, it stays User.
                RoleEnum role = RoleEnum.User;
                IList TpRole = new List<RoleEnum>() { RoleEnum.ManagementLevel, RoleEnum.CentralSales, RoleEnum.SpGeneralCount,RoleEnum.MetropolisSale,RoleEnum.CommonSale,RoleEnum.MetropolisManageDep, RoleEnum.MetropolisCount, RoleEnum.DistrictManageDep, RoleEnum.DistrictCount,
                    RoleEnum.CorpalAreaManageDep, RoleEnum.CorpalAreaCount };
                if (factory.getList() != null && factory.getList().Count > 0)
                {
                    var s = factory.getList()[0] as User;
                    if (TpRole.Contains(s.Role))
                        role = RoleEnum.ManagementLevel;
                }
                UserBatchOperation e = new UserBatchOperation(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(19944));
                // Disable receives the ids as requested, not the filtered list, together with the
                // caller's full name and the chosen role.
                UserBatchOperation.BatchResult? d = e.Disable(deleteIds, this.memberShip.Current.FullName, role);
                // Fewer than five ids yields a fixed success or error message based on IsOk. Five
                // or more yields Success with the batch result text whatever IsOk reports. For
                // example, 3 ids with a failure give ServerError, while 7 ids always give Success.
                if (deleteIds.Count < 5)
                {
                    if (e.IsOk())
                    {
                        return JsonUtils.AjaxResultJson(ResultFlag.Success, e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(320016));
                    }
                    return JsonUtils.AjaxResultJson(ResultFlag.ServerError, e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(324102));
                }
                return JsonUtils.AjaxResultJson(ResultFlag.Success, d.ToString());
            }
            return JsonUtils.AjaxResultJson(ResultFlag.AuthRefused, "");
        }

        /// <summary>
        /// Restores users under permission 9100015, using the same self check and id filtering as
        /// DelUsers.
        /// </summary>
        public ActionResult RestoreUsers(List<long> restoreIds)
        {
            if (this.memberShip.HasAuthorize(9100015L, 0, AuthCheckBehavior.Return))
            {
                IUsers factory = new Users();
                IList user = factory.getList();
                if (restoreIds.Contains(user.Cast<User>()
                    .Where<User>(m => m.Id == this.memberShip.Current.Id).ToList().First().Id))
                {
                    return Result(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(324130));
                }
                var restoreIdsList = new List<long>();
                foreach (long id in restoreIds)
                {
                    User User = (User)factory.getList().Cast<User>().Where(u => u.Id == id).SingleOrDefault();
                    if (User != null)
                    {
                        if (!restoreIdsList.Contains((long)User.Id))
                        {
                            restoreIdsList.Add((long)User.Id);
                        }
                    }
                }
                factory.SetIds(restoreIdsList);

                UserBatchOperation a = new UserBatchOperation(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2870));
                // Restore gets only the requested ids, with no caller name or role.
                UserBatchOperation.BatchResult? d = a.Restore(restoreIds);
                // Same five-id threshold as DelUsers decides between the fixed message and the
                // batch result text.
                if (restoreIds.Count < 5)
                {
                    if (a.IsOk())
                    {
                        return JsonUtils.AjaxResultJson(ResultFlag.Success, e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(320016));
                    }
                    return JsonUtils.AjaxResultJson(ResultFlag.ServerError, e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(324214));
                }
                return JsonUtils.AjaxResultJson(ResultFlag.Success, d.ToString());
            }
            return JsonUtils.AjaxResultJson(ResultFlag.AuthRefused, "");
        }

        /// <summary>
        /// Permanently deletes users under permission 9100007, following the same self check,
        /// filtering and result rules as the other actions.
        /// </summary>
        public ActionResult DeleteUsers(List<long> deleteIds)
        {
            if (this.memberShip.HasAuthorize(9100007L, 0, AuthCheckBehavior.Return))
            {
                IUsers factory = new Users();
                IList user = factory.getList();
                if (deleteIds.Contains(user.Cast<User>()
                    .Where<User>(m => m.Id == this.memberShip.Current.Id).ToList().First().Id))
                {
                    return Result(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(324240));
                }
                var deleteIdsList = new List<long>();
                foreach (long id in deleteIds)
                {
                    User User = (User)factory.getList().Cast<User>().Where(u => u.Id == id).SingleOrDefault();
                    if (User != null)
                    {
                        if (!deleteIdsList.Contains((long)User.Id))
                        {
                            deleteIdsList.Add((long)User.Id);
                        }
                    }
                }
                factory.SetIds(deleteIdsList);

                UserBatchOperation i = new UserBatchOperation(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2854));
                // Delete receives the requested ids and the caller's full name, but no role.
                UserBatchOperation.BatchResult? o = i.Delete(deleteIds, this.memberShip.Current.FullName);
                if (deleteIds.Count < 5)
                {
                    if (i.IsOk())
                    {
                        return JsonUtils.AjaxResultJson(ResultFlag.Success, e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(320016));
                    }
                    return JsonUtils.AjaxResultJson(ResultFlag.ServerError, e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(324334));
                }
                return JsonUtils.AjaxResultJson(ResultFlag.Success, o.ToString());
            }
            return JsonUtils.AjaxResultJson(ResultFlag.AuthRefused, "");
        }

        /// <summary>
        /// Removes users under permission 9100005; the self check uses its own refusal message.
        /// </summary>
        public ActionResult RemoveUsers(List<long> deleteIds)
        {
            if (this.memberShip.HasAuthorize(9100005L, 0, AuthCheckBehavior.Return))
            {
                IUsers factory = new Users();
                IList user = factory.getList();
                if (deleteIds.Contains(user.Cast<User>()
                    .Where<User>(m => m.Id == this.memberShip.Current.Id).ToList().First().Id))
                {
                    return Result(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(324350));
                }
                var deleteIdsList = new List<long>();
                foreach (long id in deleteIds)
                {
                    User User = (User)factory.getList().Cast<User>().Where(u => u.Id == id).SingleOrDefault();
                    if (User != null)
                    {
                        if (!deleteIdsList.Contains((long)User.Id))
                        {
                            deleteIdsList.Add((long)User.Id);
                        }
                    }
                }
                factory.SetIds(deleteIdsList);

                UserBatchOperation a = new UserBatchOperation(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2895));
                // Remove receives only the requested ids; the filtered list set on the factory is
                // not passed to it.
                UserBatchOperation.BatchResult? s = a.Remove(deleteIds);
                // Under five ids the reply depends on IsOk; at five or more it is Success carrying
                // the batch result text.
                if (deleteIds.Count < 5)
                {
                    if (a.IsOk())
                    {
                        return JsonUtils.AjaxResultJson(ResultFlag.Success, e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(320016));
                    }
                    return JsonUtils.AjaxResultJson(ResultFlag.ServerError, e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(324454));
                }
                return JsonUtils.AjaxResultJson(ResultFlag.Success, s.ToString());
            }
            return JsonUtils.AjaxResultJson(ResultFlag.AuthRefused, "");
        }
        #endregion
    }
}
