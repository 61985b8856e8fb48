using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Brivenex.QDF.IDAL;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Spring.Context;

namespace MELVABEX.Controllers
{
    /// <summary>The user actions of SettingsController.UserBulkActions: the session's member, a refusal with its message.</summary>
    public partial class SettingsController
    {
        private MemberShip memberShip
        {
            get { return MELVABEXSessionManager.Identity(null) ?? new MemberShip(); }
        }

        private ActionResult Result(string message)
        {
            return ToJson(false, message, "");
        }
    }

    /// <summary>A query factory of one entity (T) with its list object (I): the application's query factory, taken afresh by Init.</summary>
    public interface ICBCRMQueryFactory<T, I> : ICBCRMQueryFactory
    {
    }

    public class CBCRMQueryFactory<T, I> : ICBCRMQueryFactory<T, I>
    {
        private ICBCRMQueryFactory inner;

        internal ICBCRMQueryFactory Inner
        {
            get { return inner ?? (inner = MELVABEXAppContext.GetQueryFactory()); }
            set { inner = value; }
        }

        public IQueryable<TEntity> Create<TEntity>(bool enableDyQuery = false, DataAuthAdapterMetaData authAdapterMetaData = null)
        {
            return Inner.Create<TEntity>(enableDyQuery, authAdapterMetaData);
        }

        public IQueryable<TEntity> Query<TEntity>(bool enableDyQuery = false, DataAuthAdapterMetaData authAdapterMetaData = null)
        {
            return Inner.Query<TEntity>(enableDyQuery, authAdapterMetaData);
        }

        public ControllerContext ControllerContext { get { return Inner.ControllerContext; } set { Inner.ControllerContext = value; } }
        public ITranRepository Repository { get { return Inner.Repository; } set { Inner.Repository = value; } }
        public IRepository NRepository { get { return Inner.NRepository; } set { Inner.NRepository = value; } }
        public MemberShip MemberShip { get { return Inner.MemberShip; } set { Inner.MemberShip = value; } }
        public IApplicationContext App { get { return Inner.App; } set { Inner.App = value; } }
    }

    /// <summary>Init, SetSearch and Search of a query factory (SettingsController.UserBulkActions's user list).</summary>
    public static class QueryFactorySearch
    {
        /// <summary>Takes a fresh application factory for the session's member.</summary>
        public static void Init(this ICBCRMQueryFactory factory)
        {
            var own = factory as CBCRMQueryFactory<User, IUsers>;
            if (own != null)
                own.Inner = MELVABEXAppContext.GetQueryFactory();
            factory.MemberShip = MELVABEXSessionManager.Identity(null);
        }

        /// <summary>Names the search the factory runs (a hidden string); no file reads the name back, so nothing is kept.</summary>
        public static void SetSearch(this ICBCRMQueryFactory factory, string name)
        {
        }

        /// <summary>The users outside the recycle bin that match the condition, a page of them in the default order, as the site's list result.</summary>
        public static SysActionResult Search(this ICBCRMQueryFactory factory, UserSearchCondition c)
        {
            IEnumerable<User> users = factory.Query<User>().Where(u => u.InRecycleBin == false).ToList();
            if (c.DepartmentId.HasValue)
                users = users.Where(u => u.Group != null && u.Group.Id == c.DepartmentId.Value);
            if (c.HandleDpts != null && c.HandleDpts.Count > 0)
                users = users.Where(u => u.Group != null && c.HandleDpts.Contains(u.Group.Id));
            if (c.Status.HasValue)
                users = users.Where(u => u.IsAvailable == (c.Status.Value == Enums.StatusEnum.Enabled));
            if (!string.IsNullOrEmpty(c.Name))
                users = users.Where(u => (u.FullName ?? "").Contains(c.Name) || (u.UserName ?? "").Contains(c.Name));
            var list = users.OrderBy(u => u.Id).ToList();
            if (c.Sort != null && c.Sort.Desc)
                list.Reverse();
            var rows = list.Skip(c.Start).Take(c.Limit > 0 ? c.Limit : list.Count).ToList();
            return new SysActionResult { Result = true, Code = "200", Data = new { total = list.Count, rows = rows } };
        }
    }

    /// <summary>The conditions of a user search, set one by one.</summary>
    public class UserSearchCondition
    {
        public int Start { get; private set; }
        public int Limit { get; private set; }
        public long? Owner { get; private set; }
        public bool OwnerInDpt { get; private set; }
        public long? CategoryId { get; private set; }
        public int? StageId { get; private set; }
        public int? TypeId { get; private set; }
        public long? DepartmentId { get; private set; }
        public Enums.StatusEnum? Status { get; private set; }
        public string Name { get; private set; }
        public Enums.KeyTypeEnum KeyType { get; private set; }
        public Sorter Sort { get; private set; }
        public bool NeedOwnerDptInfo { get; private set; }
        public List<long> HandleDpts { get; private set; }

        public static UserSearchCondition Create() { return new UserSearchCondition(); }
        public UserSearchCondition SetStart(int v) { Start = v; return this; }
        public UserSearchCondition SetLimit(int v) { Limit = v; return this; }
        public UserSearchCondition SetOwner(long? v) { Owner = v; return this; }
        public UserSearchCondition SetOwnerInDpt(bool v) { OwnerInDpt = v; return this; }
        public UserSearchCondition SetCategoryId(long? v) { CategoryId = v; return this; }
        public UserSearchCondition SetStageId(int? v) { StageId = v; return this; }
        public UserSearchCondition SetTypeId(int? v) { TypeId = v; return this; }
        public UserSearchCondition SetDepartmentId(long? v) { DepartmentId = v; return this; }
        public UserSearchCondition SetStatus(Enums.StatusEnum? v) { Status = v; return this; }
        public UserSearchCondition SetName(string v) { Name = v; return this; }
        public UserSearchCondition SetKeyType(Enums.KeyTypeEnum v) { KeyType = v; return this; }
        public UserSearchCondition SetSort(Sorter v) { Sort = v; return this; }
        public UserSearchCondition SetNeedOwnerDptInfo(bool v) { NeedOwnerDptInfo = v; return this; }
        public UserSearchCondition SetHandleDpts(List<long> v) { HandleDpts = v; return this; }
    }

    public static class Enums
    {
        /// <summary>A user's status as the list filters it (values chosen here: 0 disabled, 1 enabled).</summary>
        public enum StatusEnum { Disabled = 0, Enabled = 1 }

        /// <summary>What the search key is matched against.</summary>
        public enum KeyTypeEnum { Name }
    }

    /// <summary>An order of a list: by id, ascending unless Desc.</summary>
    public class Sorter
    {
        public bool Desc { get; set; }

        public static Sorter GetDefaultSort() { return new Sorter(); }
    }

    /// <summary>The users of the list: all outside the recycle bin, or those of a department, or of given ids.</summary>
    public interface IUsers
    {
        void SetInDptId(long departmentId);
        void SetIds(List<long> ids);
        IList getList(int limit = 0);
    }

    public class Users : IUsers
    {
        private long? departmentId;
        private List<long> ids;

        public void SetInDptId(long departmentId) { this.departmentId = departmentId; }

        public void SetIds(List<long> ids) { this.ids = ids; }

        public IList getList(int limit = 0)
        {
            IEnumerable<User> users = new EntityBiz<User>().FindAll();
            if (departmentId.HasValue)
                users = users.Where(u => u.Group != null && u.Group.Id == departmentId.Value);
            if (ids != null)
                users = users.Where(u => ids.Contains(u.Id));
            var list = users.OrderBy(u => u.Id).ToList();
            return limit > 0 ? list.Take(limit).ToList() : list;
        }
    }

    /// <summary>The sales-hierarchy roles a user batch runs as (SettingsController.DelUsers).</summary>
    public enum RoleEnum
    {
        User, ManagementLevel, CentralSales, SpGeneralCount, MetropolisSale, CommonSale, MetropolisManageDep,
        MetropolisCount, DistrictManageDep, DistrictCount, CorpalAreaManageDep, CorpalAreaCount
    }

    /// <summary>Disables, restores, deletes (to the recycle bin) or removes users of given ids, each in its own write.</summary>
    public class UserBatchOperation
    {
        /// <summary>How a batch went: every user done, some, or none.</summary>
        public enum BatchResult { Done, Partly, None }

        private readonly string name;
        private BatchResult? result;

        public UserBatchOperation(string name)
        {
            this.name = name;
        }

        public bool IsOk()
        {
            return result == BatchResult.Done;
        }

        public BatchResult? Disable(List<long> ids, string by, RoleEnum role)
        {
            return Run(ids, (repository, u) => { u.IsAvailable = false; repository.Update(u); });
        }

        public BatchResult? Restore(List<long> ids)
        {
            return Run(ids, (repository, u) => { u.IsAvailable = true; repository.Update(u); });
        }

        public BatchResult? Delete(List<long> ids, string by)
        {
            return Run(ids, (repository, u) => { u.InRecycleBin = true; repository.Update(u); });
        }

        public BatchResult? Remove(List<long> ids)
        {
            return Run(ids, (repository, u) => repository.Delete(u));
        }

        private BatchResult? Run(List<long> ids, Action<ITranRepository, User> step)
        {
            if (ids == null || ids.Count == 0)
                return result = null;
            int done = 0;
            foreach (var id in ids)
            {
                var factory = MELVABEXAppContext.GetQueryFactory();
                var user = factory.Query<User>().Where(u => u.Id == id).FirstOrDefault();
                if (user == null)
                    continue;
                try
                {
                    step(factory.Repository, user);
                    factory.Repository.SubmitChange();
                    done++;
                }
                catch (Exception)
                {
                }
            }
            return result = done == ids.Count ? BatchResult.Done : done > 0 ? BatchResult.Partly : BatchResult.None;
        }
    }

    /// <summary>Flags of an ajax answer.</summary>
    public enum ResultFlag
    {
        Success, ServerError, AuthRefused
    }

    /// <summary>The site's JSON answer of a flag and a message: Result true on Success, the flag's name as the code.</summary>
    public static class JsonUtils
    {
        public static ActionResult AjaxResultJson(ResultFlag flag, string message)
        {
            return new SysActionResult { Result = flag == ResultFlag.Success, Message = message, Code = flag.ToString() };
        }
    }
}
