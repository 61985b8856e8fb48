// The record reads and writes OfficeController.AssetUseRequests calls on a repository, over the query factory's Query<T>() and the repository's writes.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using Brivenex.QDF.IDAL;
using MELVABEX.Models.Entity;

namespace MELVABEX.Utils
{
    public static class RepositoryQueries
    {
        private static IRepository Or(IRepository repository)
        {
            return repository ?? MELVABEXAppContext.GetQueryFactory().NRepository;
        }

        public static IQueryable<T> CreateObjQuery<T>(this IRepository repository)
        {
            return MELVABEXAppContext.GetQueryFactory().Query<T>();
        }

        public static IList<T> All<T>(this IQueryable<T> query)
        {
            return query.ToList();
        }

        public static IList<T> FindAll<T>(this IRepository repository, Expression<Func<T, bool>> predicate)
        {
            return repository.CreateObjQuery<T>().Where((Expression<Func<T, bool>>)new EntityQuery<Basic<long>>.CallsEvaluated().Visit(predicate)).ToList();
        }

        public static void Modify(this IRepository repository, object entity)
        {
            Or(repository).Update(entity);
        }

        public static void Modify<T>(this IRepository repository, IEnumerable<T> entities)
        {
            foreach (var entity in entities)
                Or(repository).Update(entity);
        }

        public static object ExecuteScalar(this IRepository repository, string sql)
        {
            var table = Or(repository).Find(sql).Tables[0];
            return table.Rows.Count == 0 ? null : table.Rows[0][0];
        }

        public static T Get<T>(this Basic<long> entity, object id)
        {
            return (T)Or(entity.Repository).FindById(typeof(T), id);
        }
    }

    public static class MapperHelper
    {
        public static void Copy<T>(T source, object target)
        {
            foreach (var prop in typeof(T).GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
            {
                var to = target.GetType().GetProperty(prop.Name);
                if (to != null && to.CanWrite && to.PropertyType.IsAssignableFrom(prop.PropertyType))
                    to.SetValue(target, prop.GetValue(source, null), null);
            }
        }

        /// <summary>The records as JSON: their plain values, a linked record as its id (MarketController.DynamicRecords).</summary>
        public static Newtonsoft.Json.Linq.JArray GetJArrayFromList(System.Collections.IEnumerable list)
        {
            var array = new Newtonsoft.Json.Linq.JArray();
            foreach (var item in list ?? new object[0])
            {
                var row = new Newtonsoft.Json.Linq.JObject();
                foreach (var prop in NHibernate.NHibernateUtil.GetClass(item).GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
                {
                    var type = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                    if (type.IsPrimitive || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime))
                        row[prop.Name] = Newtonsoft.Json.Linq.JToken.FromObject(prop.GetValue(item, null) ?? Newtonsoft.Json.Linq.JValue.CreateNull());
                    else if (typeof(MELVABEX.Models.Entity.Basic<long>).IsAssignableFrom(type))
                        row[prop.Name] = ((MELVABEX.Models.Entity.Basic<long>)prop.GetValue(item, null))?.Id;
                }
                array.Add(row);
            }
            return array;
        }
    }

    public class StateFieldHelper
    {
        public string GetRelationFieldInfo(string nameSpace, string entity, string field, string value)
        {
            return value;
        }
    }
}
