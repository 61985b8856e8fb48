// The session layer of the contract, receipt, project and quotation lists (FinancialAffairsController.ContractsAndCollections) over the site's NHibernate session.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using NHibernate;
using NHibernate.Criterion;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
    public partial class FinancialAffairsController
    {
        private SessionTable sessionFactory { get { return new SessionTable(); } }
        private SessionTable table { get { return sessionFactory; } }
        private SessionOperator sessionop { get { return new SessionOperator(); } }

        private JsonResult JsonMessage(bool result, string message)
        {
            return Json(new { Result = result, Message = message });
        }

        private JsonResult QueryJsonResult(JArray rows, Pager pager)
        {
            return new JTokenResult(new JObject { { "Total", pager.TotalRows }, { "Rows", rows } });
        }

        private JsonResult QueryJsonResult(JArray rows)
        {
            return new JTokenResult(rows);
        }

        private JsonResult ExportJsonResult(List<List<string>> rows, string name)
        {
            return new JTokenResult(new JObject { { "Name", name }, { "Rows", JArray.FromObject(rows) } });
        }

        private static string GetValue(JToken row, string key)
        {
            var value = row[key];
            return value == null || value.Type == JTokenType.Null ? "" : value.ToString();
        }
    }

    public class SessionTable
    {
        public ISession CurrentSession { get { return ((ISessionFactory)MELVABEXAppContext.App.GetObject("SessionFactory")).GetCurrentSession(); } }

        public ICriteria CreateCriteria<T>() where T : class
        {
            return CurrentSession.CreateCriteria<T>();
        }

        public IList<T> Query<T>(string hql, SessionParam param)
        {
            return CurrentSession.CreateQuery(hql).SetParameter(0, param.Value).List<T>();
        }

        public QueryBuilder CreateQuery()
        {
            return new QueryBuilder(CurrentSession);
        }
    }

    public class SessionParam
    {
        public string Name;
        public object Value;
    }

    public static class SessionParamExtensions
    {
        public static SessionParam CreateParam(this ISession session, string name, object value)
        {
            return new SessionParam { Name = name, Value = value };
        }
    }

    public enum QueryOperator { Eq }

    public class Term
    {
        public string Path;
        public static explicit operator Term(string path) { return new Term { Path = path }; }
    }

    public class QueryBuilder
    {
        private readonly ISession session;
        public QueryBuilder(ISession session) { this.session = session; }
        public QueryBuilder<T> From<T>() where T : class { return new QueryBuilder<T>(session.CreateCriteria<T>()); }
    }

    public class QueryBuilder<T>
    {
        private readonly ICriteria criteria;
        public QueryBuilder(ICriteria criteria) { this.criteria = criteria; }

        public QueryBuilder<T> Where(Term term, QueryOperator op, object value)
        {
            var dot = term.Path.LastIndexOf('.');
            var path = term.Path;
            if (dot > 0)
            {
                var alias = term.Path.Substring(0, dot);
                if (criteria.GetCriteriaByAlias(alias) == null) criteria.CreateAlias(alias, alias);
            }
            criteria.Add(Restrictions.Eq(path, value));
            return this;
        }

        public QueryBuilder<T> Take(int count)
        {
            criteria.SetMaxResults(count);
            return this;
        }

        public SelectedProperty SelectProperty(Expression<Func<T, object>> property)
        {
            var body = property.Body is UnaryExpression ? ((UnaryExpression)property.Body).Operand : property.Body;
            var path = body.ToString();
            path = path.Substring(path.IndexOf('.') + 1);
            var dot = path.LastIndexOf('.');
            if (dot > 0 && criteria.GetCriteriaByAlias(path.Substring(0, dot)) == null) criteria.CreateAlias(path.Substring(0, dot), path.Substring(0, dot));
            criteria.SetProjection(Projections.Property(path));
            return new SelectedProperty(criteria);
        }

        public List<T> List()
        {
            return criteria.List().Cast<object>().Select(v => v == null ? default(T) : (T)Convert.ChangeType(v, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T))).ToList();
        }

        public static implicit operator QueryBuilder<T>(SelectedProperty selected) { return new QueryBuilder<T>(selected.Criteria); }
    }

    public class SelectedProperty
    {
        public readonly ICriteria Criteria;
        public SelectedProperty(ICriteria criteria) { Criteria = criteria; }
    }

    public class SessionOperator
    {
        public PagedJsonResult SysPaging(Pager pager, ICriteria criteria)
        {
            var count = (ICriteria)criteria.Clone();
            count.SetProjection(Projections.RowCount());
            pager.TotalRows = Convert.ToInt32(count.UniqueResult());
            var size = pager.Size > 0 ? pager.Size : pager.TotalRows;
            var rows = size == 0 ? new ArrayList() : criteria.SetFirstResult(pager.Index * size).SetMaxResults(size).List();
            return new PagedJsonResult(rows.Cast<object>().ToList(), pager.TotalRows);
        }

        public SysActionResult ParseQuery(bool parse, bool paged)
        {
            return new SysActionResult();
        }

        public JObject QueryObjectToJson(object entity)
        {
            var json = new JObject();
            foreach (var prop in StoredValues(entity)) json.Add(prop.Name, prop.GetValue(entity) == null ? null : JToken.FromObject(prop.GetValue(entity)));
            return json;
        }

        public void DeleteObject<T>(long id)
        {
            var repository = MELVABEXAppContext.GetQueryFactory().NRepository;
            var stored = repository.FindById(typeof(T), id);
            if (stored != null) repository.Delete(stored);
        }

        public static IEnumerable<PropertyInfo> StoredValues(object entity)
        {
            return NHibernateUtil.GetClass(entity).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p =>
            {
                var type = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                return p.GetIndexParameters().Length == 0 && (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime));
            });
        }

        public static class ParseTransforms
        {
            public static Func<object, JObject> Auth(MemberShip memberShip) { throw new NotSupportedException(); }
        }
    }

    public static class SessionOperatorExtensions
    {
        public static JArray FmtJsonResult<T>(this IEnumerable<T> list, Func<object, JObject> transform)
        {
            return new JArray(list.Select(e => (object)transform(e)));
        }
    }

    public class JTokenResult : JsonResult
    {
        private readonly JToken token;
        public JTokenResult(JToken token) { this.token = token; }
        public override void ExecuteResult(ControllerContext context)
        {
            context.HttpContext.Response.ContentType = "application/json";
            context.HttpContext.Response.Write(token.ToString(Newtonsoft.Json.Formatting.None));
        }
    }

    public class PagedJsonResult : JsonResult
    {
        private readonly List<object> rows;
        private readonly int total;
        public event EventHandler<ParsePropEventArgs> OnParseProp;
        public event EventHandler<ParseEntityEventArgs> OnParseEntity;

        public PagedJsonResult(List<object> rows, int total)
        {
            this.rows = rows;
            this.total = total;
        }

        public override void ExecuteResult(ControllerContext context)
        {
            var array = new JArray();
            foreach (var entity in rows)
            {
                var json = new JObject();
                foreach (var prop in SessionOperator.StoredValues(entity))
                {
                    var args = new ParsePropEventArgs(entity, json, prop.GetValue(entity), prop.Name, prop);
                    if (OnParseProp != null) OnParseProp(this, args);
                    if (!args.Handled) json[prop.Name] = args.Val == null ? null : JToken.FromObject(args.Val);
                }
                if (OnParseEntity != null) OnParseEntity(this, new ParseEntityEventArgs(entity, json, "", null));
                array.Add(json);
            }
            new JTokenResult(new JObject { { "Total", total }, { "Rows", array } }).ExecuteResult(context);
        }
    }
}

namespace MELVABEX.Utils
{
    public enum ProjectBelong { 公司 = 1, 个人 = 2 }

    public static class ParseConHelper
    {
        public static string ParseHelper(decimal type) { return type.ToString("0"); }
    }
}
