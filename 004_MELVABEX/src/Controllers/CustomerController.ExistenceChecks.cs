/*
 * Two actions check whether any customer or contact not in the recycle bin already holds a given
 * value in the column that the key selects, and they return the matches through ToJson; a third
 * method builds a SQL where-fragment for customers from a membership. Both checks follow the same
 * path: trim the value, return early when it is empty, compose a LINQ query, add one column filter
 * chosen by the key, then project and materialize. The LINQ filters only run when ToList is
 * called, so no database work happens on the early-return paths.
 */
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Linq;
using System.Text;

namespace MELVABEX.Controllers
{
    public partial class CustomerController : BaseController
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public System.Web.Mvc.ActionResult CheckCustomerExists(MELVABEX.Utils.ICBCRMQueryFactory factory, string key, string value, long? cid)
        {
            // Trimming first means a whitespace-only value such as "   " becomes empty and is
            // answered with Exists = false without any query.
            if (value != null)
            {
                value = value.Trim();
            }
            if (string.IsNullOrEmpty(value))
            {
                return ToJson(true, "", EncodedStrings.Get(15648), new { Exists = false }, null);
            }
            IQueryable<Customer> query = factory.Query<Customer>(false, null).Where(c => c.InRecycleBin == false);
            if (cid.HasValue)
            {
                // When cid is given, the record with that id is left out, so a record's own value
                // is not counted against itself; with cid null, every record is considered.
                query = query.Where(c => c.Id != cid);
            }
            // The key chooses exactly one of three columns, and comparison is by equality on the
            // trimmed value.
            if (key == EncodedStrings.Get(33382))
            {
                query = query.Where(c => c.Email == value);
            }
            else if (key == EncodedStrings.Get(33396))
            {
                query = query.Where(c => c.QQ == value);
            }
            else if (key == EncodedStrings.Get(33404))
            {
                query = query.Where(c => c.Wangwang == value);
            }
            else
            {
                // An unrecognised key returns a result whose first argument is false and whose
                // data is null, and no query runs.
                return ToJson(false, EncodedStrings.Get(18918), EncodedStrings.Get(15648), null, null);
            }
            // Projecting to Id and Name limits what is read and returned; ToList executes the
            // composed query here, and Exists is true when at least one row matched.
            var list = query.Select(c => new { Id = c.Id, Name = c.Name }).ToList();
            return ToJson(true, "", EncodedStrings.Get(15648), new { Exists = list.Count > 0, Customers = list }, null);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public System.Web.Mvc.ActionResult CheckContactsExists(MELVABEX.Utils.ICBCRMQueryFactory factory, string key, string value, long? cid)
        {
            if (value != null)
            {
                value = value.Trim();
            }
            if (string.IsNullOrEmpty(value))
            {
                return ToJson(true, "", EncodedStrings.Get(15648), new { Exists = false }, null);
            }
            // Same flow as CheckCustomerExists, applied to contacts instead.
            IQueryable<Contacts> query = factory.Query<Contacts>(false, null).Where(c => c.InRecycleBin == false);
            if (cid.HasValue)
            {
                query = query.Where(c => c.Id != cid);
            }
            if (key == EncodedStrings.Get(33382))
            {
                query = query.Where(c => c.Email == value);
            }
            else if (key == EncodedStrings.Get(33396))
            {
                query = query.Where(c => c.QQ == value);
            }
            else if (key == EncodedStrings.Get(33404))
            {
                query = query.Where(c => c.Wangwang == value);
            }
            else
            {
                return ToJson(false, EncodedStrings.Get(18918), EncodedStrings.Get(15648), null, null);
            }
            // Each match also carries its owning customer's id and name, read through the Customer
            // navigation property.
            var list = query.Select(c => new { Id = c.Id, Name = c.Name, Cid = c.Customer.Id, CName = c.Customer.Name }).ToList();
            return ToJson(true, "", EncodedStrings.Get(15648), new { Exists = list.Count > 0, Contacts = list }, null);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected string GetCustomerSqlWhere(MELVABEX.Utils.MemberShip memberShip)
        {
            // With unrestricted access no restriction is needed, so an empty string is returned
            // and nothing is built.
            if (HasUnrestrictedAccess(memberShip))
            {
                return string.Empty;
            }
            StringBuilder stringBuilder = new StringBuilder();
            AppendText(stringBuilder, EncodedStrings.Get(49284));
            // Each of the eight calls pairs a condition text with a GetSqlIn result for a distinct
            // numeric code; the fragment is framed by the text appended before and after them.
            AppendCondition(stringBuilder, EncodedStrings.Get(49302), GetSqlIn(memberShip, 1020100L, EncodedStrings.Get(9766), "", false));
            AppendCondition(stringBuilder, EncodedStrings.Get(49406), GetSqlIn(memberShip, 1020200L, EncodedStrings.Get(9766), "", false));
            AppendCondition(stringBuilder, EncodedStrings.Get(49510), GetSqlIn(memberShip, 1020300L, EncodedStrings.Get(9766), "", false));
            AppendCondition(stringBuilder, EncodedStrings.Get(49614), GetSqlIn(memberShip, 1020400L, EncodedStrings.Get(9766), "", false));
            AppendCondition(stringBuilder, EncodedStrings.Get(49718), GetSqlIn(memberShip, 1020500L, EncodedStrings.Get(9766), "", false));
            AppendCondition(stringBuilder, EncodedStrings.Get(49822), GetSqlIn(memberShip, 1020600L, EncodedStrings.Get(9766), "", false));
            AppendCondition(stringBuilder, EncodedStrings.Get(49926), GetSqlIn(memberShip, 1020700L, EncodedStrings.Get(9766), "", false));
            AppendCondition(stringBuilder, EncodedStrings.Get(50030), GetSqlIn(memberShip, 1020800L, EncodedStrings.Get(9766), "", false));
            AppendText(stringBuilder, EncodedStrings.Get(50130));
            return stringBuilder.ToString();
        }
    }
}
