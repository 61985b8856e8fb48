using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.IDAL;
using NHibernate;
using NHibernate.Criterion;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// What HRController.ReportCharts (personal data, attendance statistics, satisfaction charts) calls: its
    /// criteria queries on the application's session, its answer helpers and look-ups.
    /// </summary>
    public partial class HRController
    {
        private string apiMessage;

        /// <summary>Criteria queries on the session of the application's query factory.</summary>
        protected OrmRepository ORMRepository
        {
            get { return new OrmRepository(MELVABEXAppContext.GetQueryFactory()); }
        }

        /// <summary>Runs the work; its message is the answer's once ApiOk answers (an exception goes to the caller).</summary>
        protected void ApiRun(Action work, string message)
        {
            work();
            apiMessage = message;
        }

        protected ActionResult ApiOk(object data)
        {
            return new SysActionResult { Result = true, Message = apiMessage, Data = data };
        }

        protected ActionResult ApiFail(string message)
        {
            return new SysActionResult { Result = false, Message = message };
        }

        /// <summary>The entries under the dictionary entries coded code, in their order.</summary>
        protected List<DictionaryData> GetChildsByCode(string code)
        {
            var all = new EntityBiz<DictionaryData>().FindAll();
            var parents = all.Where(d => d.Code == code).Select(d => d.Id).ToList();
            return all.Where(d => d.ParentId.HasValue && parents.Contains(d.ParentId.Value)).OrderBy(d => d.Sort).ToList();
        }

        /// <summary>The ids of the departments of that name.</summary>
        protected List<long> GetDptByName(string name)
        {
            return MELVABEXAppContext.GetQueryFactory().Query<Group>().Where(g => g.InRecycleBin == false && g.Name == name).ToList().Select(g => g.Id).ToList();
        }

        /// <summary>
        /// Saves the personal data posted as "User.…" (code: the kind of record, 101 the basic data) onto the
        /// user of the archive entityId.
        /// </summary>
        protected ActionResult UserInformation_Save(User user, string code, int entityId)
        {
            var factory = MELVABEXAppContext.GetQueryFactory();
            var archive = user.EmployeeArchive;
            if (archive == null || archive.UserId == null)
                return new SysActionResult { Result = false, Message = "档案不存在" };
            var target = factory.Query<User>().Where(u => u.Id == archive.UserId.Value).FirstOrDefault();
            if (target == null)
                return new SysActionResult { Result = false, Message = "用户不存在" };
            foreach (var key in Request.Form.AllKeys.Where(k => k != null && k.StartsWith("User.")))
            {
                var prop = typeof(User).GetProperty(key.Substring(5));
                if (prop != null && prop.CanWrite && (prop.PropertyType.IsValueType || prop.PropertyType == typeof(string)))
                    prop.SetValue(target, prop.GetValue(user, null), null);
            }
            factory.Repository.Update(target);
            factory.Repository.SubmitChange();
            return new SysActionResult { Result = true, Data = target.Id };
        }

        /// <summary>Stores a points record through the repository (a new one is saved, a stored one updated).</summary>
        internal static void HandleIntegral(object repository, Integral m, string entityName, LockMode mode)
        {
            Store(repository, m, m.Id, entityName, mode);
        }

        /// <summary>Stores an archive through the repository (a new one is saved, a stored one updated).</summary>
        internal static void HandleEmployeeArchive(object repository, EmployeeArchive m, string entityName, LockMode mode)
        {
            Store(repository, m, m.Id, entityName, mode);
        }

        private static void Store(object repository, object m, long id, string entityName, LockMode mode)
        {
            var repo = (IRepository)repository;
            if (id == 0)
                repo.Save(m, null, entityName);
            else
                repo.Update(m, entityName, mode);
        }

        private sealed partial class FieldRenderer
        {
            public List<Group> groups;
            public List<DictionaryData> dicts;
        }
    }

    /// <summary>Criteria queries (HRController.ReportCharts's ORMRepository) on the current session of a query factory.</summary>
    public class OrmRepository
    {
        private readonly ISession session;

        public OrmRepository(ICBCRMQueryFactory factory)
        {
            session = ((Repository)factory.NRepository).SessionFactory.GetCurrentSession();
        }

        public OrmQuery<T> Query<T>() where T : class
        {
            return new OrmQuery<T>(session.CreateCriteria<T>());
        }

        public OrmQuery<T> Query<T>(Expression<Func<T, bool>> predicate) where T : class
        {
            return Query<T>().Where(predicate);
        }

        /// <summary>The record of that id (given as any number, read as the entity's id type).</summary>
        public T Get<T>(object id)
        {
            var idType = session.SessionFactory.GetClassMetadata(typeof(T)).IdentifierType.ReturnedClass;
            return session.Get<T>(Convert.ChangeType(id, idType));
        }
    }

    /// <summary>A criteria query: conditions, projected properties, and its rows.</summary>
    public class OrmQuery<T> : IEnumerable<T> where T : class
    {
        private readonly ICriteria criteria;
        private string[] properties;

        public OrmQuery(ICriteria criteria)
        {
            this.criteria = criteria;
        }

        /// <summary>The query itself, for the next condition.</summary>
        public OrmQuery<T> And
        {
            get { return this; }
        }

        public OrmQuery<T> Where(ICriterion criterion)
        {
            criteria.Add(criterion);
            return this;
        }

        public OrmQuery<T> Where(Expression<Func<T, bool>> predicate)
        {
            criteria.Add(Restrictions.Where(predicate));
            return this;
        }

        /// <summary>Only these properties (property paths of T) are read.</summary>
        public OrmQuery<T> SelectProperties(params string[] names)
        {
            properties = names;
            var list = Projections.ProjectionList();
            foreach (var name in names)
                list.Add(Projections.Property(name), name);
            criteria.SetProjection(list);
            return this;
        }

        public IList<T> List()
        {
            return criteria.List<T>();
        }

        /// <summary>The projected rows, each as its property names and values (converted as typeMappings says).</summary>
        public IList<TRow> List<TRow>(IDictionary<string, Type> typeMappings) where TRow : class
        {
            var rows = new List<TRow>();
            foreach (var row in criteria.List())
            {
                var values = properties.Length == 1 ? new[] { row } : (object[])row;
                var item = new Dictionary<string, object>();
                for (int i = 0; i < properties.Length; i++)
                {
                    Type type;
                    item[properties[i]] = values[i] != null && typeMappings != null && typeMappings.TryGetValue(properties[i], out type) ? Convert.ChangeType(values[i], type) : values[i];
                }
                rows.Add(item as TRow);
            }
            return rows;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return List().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
