// What HRController.ResumeTracking (résumé lists, tracking, assignment) calls: its service over the application's query factory, page, filter and answer types.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    public partial class HRController
    {
        private HQLSimpleObjectService servicebase;

        protected HQLSimpleObjectService Servicebase
        {
            get { return servicebase ?? (servicebase = new HQLSimpleObjectService()); }
        }
    }

    public class HQLSimpleObjectService
    {
        private readonly ICBCRMQueryFactory factory = MELVABEXAppContext.GetQueryFactory();

        public object CurrentInfo { get; set; }

        public object Context
        {
            get { throw new NotSupportedException(); }
        }

        public IQueryable<T> Linq<T>()
        {
            return factory.Query<T>();
        }

        public IQueryable<T> Linq<T>(Expression<Func<T, bool>> predicate)
        {
            return factory.Query<T>().Where(predicate);
        }

        public T Find<T>(long id)
        {
            return (T)factory.NRepository.FindById(typeof(T), id);
        }

        public T Find<T>(Expression<Func<T, bool>> predicate)
        {
            return factory.Query<T>().Where(predicate).FirstOrDefault();
        }

        public T Get<T>(long? id)
        {
            return id.HasValue ? Find<T>(id.Value) : default(T);
        }

        public void Save<T>(T entity)
        {
            factory.NRepository.SaveOrUpdate(entity);
        }

        public void Update<T>(T entity)
        {
            factory.NRepository.Update(entity);
        }

        public void Delete<T>(long id)
        {
            factory.NRepository.Delete(Find<T>(id));
        }

        public List<Resume> ExecNhQuery(Type owner, ResumeListFilter filter, string hqlName, object parameters, bool ordered)
        {
            throw new NotSupportedException();
        }

        public int[] GetTotalCount(ResumeListFilter filter, Type owner, string hqlName)
        {
            throw new NotSupportedException();
        }

        public void SetProperty(string entity, string column, string value, string keyColumn, long key)
        {
            throw new NotSupportedException();
        }

        public Concat GetConcat(long resumeId)
        {
            throw new NotSupportedException();
        }
    }

    public class db_Entities
    {
        public string GetResumeJson(string condition)
        {
            throw new NotSupportedException();
        }
    }

    public static class HRServiceHelp
    {
        public static object GetResumesData(PageInfo page, long[] managerColor, string positionId, int maxnum = 0)
        {
            throw new NotSupportedException();
        }

        public static object GetLatestResume(string keyword)
        {
            throw new NotSupportedException();
        }
    }

    public class PageInfo
    {
        public int PageSize { get; set; }
        public int CurrentPage { get; set; }
        public int TotalPages { get; set; }
        public int TotalCount { get; set; }
        public string sidx { get; set; }
        public string sord { get; set; }
        public object Entities { get; set; }
    }

    public class PageInfo<T> : PageInfo
    {
        public T FilterEntity { get; set; }
        /// <summary>The first record's offset, the page's size and its records (ProductController.ProductMaintenance's product pages).</summary>
        public int Start { get; set; }
        public int Limit { get; set; }
        public IList<T> List { get; set; }
    }

    public class ResumeListFilter
    {
        public int filterise { get; set; }
        public string keyword { get; set; }
        public string sidx { get; set; }
        public string sord { get; set; }
        public string orderby { get; set; }
        public string ids { get; set; }
        public List<long> HrIdsOrId { get; set; }
        public long? postprocess { get; set; }
        public long? categoryid { get; set; }
        public long? recruitid { get; set; }
        public string filterPost { get; set; }
        public string recruitprop { get; set; }
        public string status { get; set; }
        public string resourceID { get; set; }
        public string RLING { get; set; }
        public long? postprop { get; set; }
        public string[] departs { get; set; }
        public string users { get; set; }
        public int age { get; set; }
        public string sex { get; set; }
        public string Degree { get; set; }
        public string workhope { get; set; }
        public string terminationstatus { get; set; }
    }

    public class JSReturn
    {
        public object Data { get; set; }
        public bool Result { get; set; }
        public string Message { get; set; }

        public event EventHandler<ParseEntityEventArgs> OnParseEntity;

        public JSReturn(object data, bool result, string message, Action<JSReturn> handler)
        {
            Data = data;
            Result = result;
            Message = message;
            if (handler != null)
                handler(this);
        }

        public JSReturn(string message)
        {
            Message = message;
        }
    }

    public enum OrderMode
    {
        Asc,
        Desc
    }

    public static class ResumeQueryExtensions
    {
        public static IQueryable<T> OrderBy<T>(this IQueryable<T> query, string path, OrderMode mode)
        {
            var parameter = Expression.Parameter(typeof(T), "c");
            Expression body = parameter;
            foreach (var name in path.Split('.').Skip(1))
                body = Expression.Property(body, name);
            var key = Expression.Lambda(body, parameter);
            var call = Expression.Call(typeof(Queryable), mode == OrderMode.Asc ? "OrderBy" : "OrderByDescending", new[] { typeof(T), body.Type }, query.Expression, Expression.Quote(key));
            return query.Provider.CreateQuery<T>(call);
        }

        public static List<T> Page<T>(this IQueryable<T> query, PageInfo page)
        {
            return query.Skip(Math.Max(page.CurrentPage - 1, 0) * page.PageSize).Take(page.PageSize).ToList();
        }
    }

    public static class LinqBinder
    {
        public static Expression<Func<T, bool>> AndAlso<T>(params Expression<Func<T, bool>>[] conditions)
        {
            var parameter = conditions[0].Parameters[0];
            var body = conditions[0].Body;
            foreach (var condition in conditions.Skip(1))
                body = Expression.AndAlso(body, new ParameterSwap(condition.Parameters[0], parameter).Visit(condition.Body));
            return Expression.Lambda<Func<T, bool>>(body, parameter);
        }
    }

    public class SessionLogin
    {
        public const string SESSION_LOGIN = "SESSION_LOGIN";
        public string Id { get; set; }
    }
}

namespace MELVABEX.Utils
{
    public static class Security
    {
        public static object CurrentInfo
        {
            get { return null; }
        }
    }
}
