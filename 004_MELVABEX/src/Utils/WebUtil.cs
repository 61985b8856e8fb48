using System;
using System.Collections.Generic;
using System.Linq;
using Brivenex.QDF.IDAL;
using MELVABEX.Models.Entity;

namespace MELVABEX.Utils
{
    /// <summary>The records of one entity through the application's query factory.</summary>
    public class EntityBiz<T> where T : Basic<long>
    {
        private ICBCRMQueryFactory Factory
        {
            get { return MELVABEXAppContext.GetQueryFactory(); }
        }

        /// <summary>The records not in the recycle bin.</summary>
        public List<T> FindAll()
        {
            return Factory.Query<T>().Where(x => x.InRecycleBin == false).ToList();
        }

        public T FindById(long? id)
        {
            return id.HasValue ? (T)Factory.NRepository.FindById(typeof(T), id.Value) : null;
        }

        /// <summary>The records whose property of that name holds the value.</summary>
        public List<T> FastFindWhere(string propertyName, object value)
        {
            var property = typeof(T).GetProperty(propertyName);
            return FindAll().Where(x => Equals(property.GetValue(x), value == null ? null : Convert.ChangeType(value, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType))).ToList();
        }

        public void SaveOrUpdate(T entity)
        {
            var factory = Factory;
            factory.Repository.SaveOrUpdate(entity);
            factory.Repository.SubmitChange();
        }

        /// <summary>Moves the records to the recycle bin.</summary>
        public void Deletes(IEnumerable<T> entities)
        {
            var factory = Factory;
            foreach (var entity in entities)
            {
                entity.InRecycleBin = true;
                factory.Repository.Update(entity);
            }
            factory.Repository.SubmitChange();
        }
    }

    /// <summary>The entities' records as the HR organisation and employee grids read them.</summary>
    public static class WebUtil
    {
        public static EntityBiz<Group> GroupBIZ { get { return new EntityBiz<Group>(); } }

        public static EntityBiz<EmployeeArchive> EmployeeArchiveBIZ { get { return new EntityBiz<EmployeeArchive>(); } }

        public static EntityBiz<User> UserBIZ { get { return new EntityBiz<User>(); } }

        public static EntityBiz<Rank> RankBIZ { get { return new EntityBiz<Rank>(); } }

        public static EntityBiz<Post> PostBIZ { get { return new EntityBiz<Post>(); } }

        public static EntityBiz<StaffType> StaffTypeBIZ { get { return new EntityBiz<StaffType>(); } }
    }

    /// <summary>A form's answer: the errors found (controller, action, message); it succeeds when there is none.</summary>
    public class FormSysActionResult
    {
        private readonly List<string> errors = new List<string>();

        public bool Success
        {
            get { return errors.Count == 0; }
        }

        public void AddError(string controller, string action, string message)
        {
            errors.Add(message);
        }

        public override string ToString()
        {
            return string.Join(" ", errors);
        }
    }

    /// <summary>A user as the department assignment lists show it, with the extra values of the list.</summary>
    public class MO_LRU_DeptAssignUser
    {
        public MO_LRU_DeptAssignUser(User user, object extra)
        {
            if (user != null)
            {
                uid = user.Id;
                name = user.UserName;
                fullname = user.FullName;
            }
            this.extra = extra;
        }

        public long uid { get; set; }

        public string name { get; set; }

        public string fullname { get; set; }

        public object extra { get; set; }
    }

    public static class FormatExtensions
    {
        public static string FormatArgs(this string format, params object[] args)
        {
            return string.Format(format, args);
        }
    }
}
