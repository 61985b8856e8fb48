// The account-book piece's (FinancialAffairsController.AccountBooks) conditions and base helpers, over the request's NHibernate session and query factory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using NHibernate;

namespace MELVABEX.Models.Entity
{
    public enum RowState { Complete, Modify, Delete, Compare }
}

namespace MELVABEX.Controllers
{
    /// <summary>One condition: a property compared with a value (a null value sets none), or a condition on a property of the property.</summary>
    public class Query
    {
        public readonly string Name;
        public readonly string Condition;
        public readonly object Value;
        public readonly Query Child;

        public Query(string name, string condition, object value) { Name = name; Condition = condition; Value = value; }
        public Query(string name, Query child) { Name = name; Child = child; }
    }

    public enum EnumAccountBookType { Input = 1, Output = 2 }

    public static class DictionaryCache
    {
        /// <summary>The dictionary entry's text (its <c>Data</c>) by its id.</summary>
        public static string GetTextByCode(long? id)
        {
            var item = id.HasValue ? MELVABEXAppContext.GetQueryFactory().Query<DictionaryData>().FirstOrDefault(d => d.Id == id.Value) : null;
            return item != null ? item.Data : null;
        }
    }

    public static class AccountBookExtensions
    {
        public static T DeserializeObject<T>(this string json)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>The record itself, written with its own fields by the result's parse handlers.</summary>
        public static T TieInAloneField<T>(this T entity) where T : Basic<long>
        {
            return entity;
        }

        /// <summary>The contract's header: its id, number and customer's name.</summary>
        public static object Biaotou(this Contract contract)
        {
            return contract == null ? null : new { id = contract.Id, contractNum = contract.ContractNum, customerName = contract.CustomerName };
        }
    }

    public class BookContext
    {
        public BookMember MemberInfo { get; set; }
    }

    public class BookMember
    {
        public string ResidentName { get; set; }
    }

    public partial class BaseController
    {
        protected ICBCRMQueryFactory factory { get { return MELVABEXAppContext.GetQueryFactory(); } }

        /// <summary>The signed-in member (<c>ResidentName</c> his full name).</summary>
        protected BookContext context
        {
            get
            {
                var member = MELVABEXSessionManager.Identity();
                return new BookContext { MemberInfo = new BookMember { ResidentName = member != null && member.Current != null ? member.Current.FullName : "" } };
            }
        }

        private static ISession BookSession { get { return ((ISessionFactory)MELVABEXAppContext.App.GetObject("SessionFactory")).GetCurrentSession(); } }

        /// <summary>The HQL condition of the list: <c>Customer</c> points at <c>CustomId</c> where the entity has no such member,
        /// <c>IsDeleted</c> 1/2 at <c>InRecycleBin</c> true/false, a condition on <c>Id</c> of an id-holding member at the member.</summary>
        private static string BookWhere<T>(List<Query> query, Dictionary<string, object> parms)
        {
            var where = new List<string>();
            foreach (var q in query)
            {
                var name = q.Name;
                var cond = q;
                if (q.Child != null)
                {
                    if (typeof(T).GetProperty(name) == null && name == "Customer") name = "CustomId";
                    var prop = typeof(T).GetProperty(name);
                    var isEntity = prop != null && typeof(Basic<long>).IsAssignableFrom(prop.PropertyType);
                    name = isEntity ? name + "." + q.Child.Name : name;
                    cond = q.Child;
                }
                var value = cond.Value;
                if (value == null) continue;
                if (name == "IsDeleted") { name = "InRecycleBin"; value = Convert.ToInt64(value) == 1; }
                var p = "p" + parms.Count;
                switch (cond.Condition)
                {
                    case "in": where.Add("x." + name + " in (:" + p + ")"); break;
                    case ">=": where.Add("x." + name + " >= :" + p); break;
                    case "<=": where.Add("x." + name + " <= :" + p); break;
                    default: where.Add("x." + name + " = :" + p); break;
                }
                parms.Add(p, value);
            }
            return "from " + typeof(T).Name + " x" + (where.Count > 0 ? " where " + string.Join(" and ", where) : "");
        }

        private static IQuery BookHql(string hql, Dictionary<string, object> parms)
        {
            var q = BookSession.CreateQuery(hql);
            foreach (var p in parms)
            {
                if (p.Value is System.Collections.IEnumerable && !(p.Value is string)) q.SetParameterList(p.Key, ((System.Collections.IEnumerable)p.Value).Cast<object>().DefaultIfEmpty(0L).ToList());
                else q.SetParameter(p.Key, p.Value);
            }
            return q;
        }

        /// <summary>The records meeting the conditions, <paramref name="size"/> of them from the <paramref name="start"/>th, in the order named ("id desc").</summary>
        protected List<T> QueryPaged<T>(List<Query> query, ref int total, int start, int size, string order) where T : Basic<long>
        {
            var parms = new Dictionary<string, object>();
            var from = BookWhere<T>(query, parms);
            total = Convert.ToInt32(BookHql("select count(*) " + from, parms).UniqueResult());
            var orderBy = string.IsNullOrEmpty(order) ? "" : " order by x." + (order.StartsWith("id", StringComparison.OrdinalIgnoreCase) ? "Id" + order.Substring(2) : order);
            return BookHql(from + orderBy, parms).SetFirstResult(start).SetMaxResults(size).List<T>().ToList();
        }

        protected List<T> QueryList<T>(List<Query> query, ref int total, int start = 0, int size = int.MaxValue, string order = null) where T : Basic<long>
        {
            return QueryPaged<T>(query, ref total, start, size, order);
        }

        /// <summary>The balance the bills meeting the conditions carry: their debits less their credits.</summary>
        protected decimal? SumQuery<T>(List<Query> query) where T : Basic<long>
        {
            var parms = new Dictionary<string, object>();
            var from = BookWhere<T>(query, parms);
            var sum = BookHql("select sum(coalesce(x.BillDebit, 0) - coalesce(x.BillCredit, 0)) " + from, parms).UniqueResult();
            return sum == null ? 0m : Convert.ToDecimal(sum);
        }

        /// <summary>The record by its id, or by the id of the record handed.</summary>
        protected T GetById<T>(object id) where T : Basic<long>
        {
            var entity = id as Basic<long>;
            if (id == null) return null;
            return BookSession.Get<T>(entity != null ? entity.Id : Convert.ToInt64(id));
        }

        protected void SaveAll<T>(List<T> rows) where T : Basic<long>
        {
            foreach (var row in rows.Where(r => r != null)) BookSession.SaveOrUpdate(row);
            BookSession.Flush();
        }

        /// <summary>Deletes (to the recycle bin) or saves the rows <paramref name="each"/> lets through, then runs <paramref name="after"/>.</summary>
        protected void ApplyRowState<T>(RowState state, List<T> rows, Func<Basic<long>, bool> each, Action after) where T : Basic<long>
        {
            foreach (var row in rows.Where(r => r != null && (each == null || each(r))))
            {
                if (state == RowState.Delete) row.InRecycleBin = true;
                if (state != RowState.Complete) BookSession.SaveOrUpdate(row);
            }
            BookSession.Flush();
            if (after != null) after();
        }

        protected void ApplyRowState<T>(RowState state, List<Query> query, Func<Basic<long>, bool> each, Action after) where T : Basic<long>
        {
            int total = 0;
            ApplyRowState(state, QueryList<T>(query, ref total), each, after);
        }

        protected SysActionResult Success(object data = null)
        {
            return new SysActionResult(data) { Result = true };
        }

        protected ActionResult View1()
        {
            return View();
        }
    }
}
