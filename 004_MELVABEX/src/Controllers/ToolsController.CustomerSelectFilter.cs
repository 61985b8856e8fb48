/*
 * Builds query filters and JSON lookups for selecting customers. getSelectData returns SQL
 * conditions on alias b for the caller to append to its query. The caller binds the positional
 * placeholders and reads any value this method adds to param. The HTTP actions return paged users,
 * permission flags and email interfaces through ToJson.
 */
namespace MELVABEX.Controllers
{
    using MELVABEX.Models.Entity;
    using MELVABEX.Utils;
    using Brivenex.QDF.Core.Collections;
    using Brivenex.QDF.LinqToHqlProvider;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Web.Mvc;

    public partial class ToolsController : BaseController
    {
        [MethodImpl(MethodImplOptions.NoInlining)] private StringBuilder getSelectData(ICBCRMQueryFactory factory, MemberShip curr, Dictionary<string, object> param, string type, string key, long? categoryId, long? subCategoryId, int? cState, long? businessType, long? serviceLabel, long? memberGrade, DateTime? addTime1, DateTime? addTime2)
        {
            StringBuilder sql = new StringBuilder(1000);
            sql.Append(@" and b.InRecycleBin=0 and b.IsAvailable=1 ");
            // These two placeholders are not bound here; the caller must supply their values in
            // this order, ahead of any later placeholder.
            sql.Append(@" and b.CustomerCategoryID=? and b.RegistrationTypeID=? ");
            // Type "C" checks one data-authority code and any other type checks the second, so
            // callers must pass exactly "C" for the first.
            long auth = (type == "C") ? 9903001L : 9903002L;
            // Super admins get no ownership clause and see every available customer.
            if (!curr.IsSuperAdmin)
            {
                var roleAuths = curr.GetDataAuth(auth);
                switch (roleAuths.RoleDataAuth.DataAuthModal)
                {
                    // With MeAuth, only customers whose sales clerk is the current user are kept.
                    case DataAuthModal.MeAuth: sql.AppendFormat(" and b.ClerkOfSaleID = {0} ", curr.Current.Id); break;
                    // A null user list falls back to the current user alone, and an empty list
                    // adds 1=0 so no rows match. For example, users [5, 7] give "in (5,7)". Any
                    // other modal adds no clause.
                    case DataAuthModal.CustomAth: var authUsers = roleAuths.RoleDataAuth.Users ?? new List<long> { curr.Current.Id }; if (authUsers.Count > 0) { var users = string.Join(",", authUsers); sql.AppendFormat(" and b.ClerkOfSaleID in ({0}) ", users); } else { sql.Append(@" and 1=0 "); } break;
                }
            }
            if (categoryId.HasValue) sql.AppendFormat(" and b.CategoryID={0} ", categoryId);
            if (subCategoryId.HasValue) sql.AppendFormat(" and b.SubCategoryID={0} ", subCategoryId);
            if (cState.HasValue) sql.AppendFormat(" and b.CState={0} ", cState);
            if (businessType.HasValue) sql.AppendFormat(" and b.BusinessTypeID={0} ", businessType);
            // This adds a positional placeholder after the two above and stores its value under
            // "scope". Dictionary.Add throws if param already holds that key.
            if (serviceLabel.HasValue) { sql.Append(" and b.id IN (select e.CorpID from melvabex_serviceMarkDetail e where e.ServiceMarkItemID=? and e.SType=0) "); param.Add("scope", serviceLabel.Value); }
            if (memberGrade.HasValue) sql.AppendFormat(" and b.membergradeid={0} ", memberGrade);
            if (addTime1.HasValue) sql.AppendFormat(" and b.addtime > '{0}' ", addTime1);
            // The end date is widened to the last millisecond of its day, so a value at 15:30
            // still includes the whole day.
            if (addTime2.HasValue) { var dt = addTime2.Value; addTime2 = dt.Date.AddDays(1).AddMilliseconds(-1); sql.AppendFormat(" and b.addtime < '{0}' ", addTime2); }
            return sql;
        }

        [MethodImpl(MethodImplOptions.NoInlining)] [HttpGet] public ActionResult GetUsersData(ICBCRMQueryFactory factory, string type, string key, int pageIndex = 1, int pageSize = 10)
        {
            // Group is fetched with each user. Only users that are available, not in the recycle
            // bin and joined are listed.
            IQueryable<User> list = factory.Create<User>(false, null).Fetch(x => x.Group).Where(x => x.InRecycleBin == false && x.IsAvailable == true && x.IsJoin == (bool?)true);
            // An empty key returns all listed users. Type "C" matches on phone and other types
            // match on email, along with name and user name.
            if (!string.IsNullOrEmpty(key))
            {
                if (type == "C")
                {
                    list = list.Where(x => x.FullName.Contains(key) || x.UserName.Contains(key) || x.Phone.Contains(key));
                }
                else
                {
                    list = list.Where(x => x.FullName.Contains(key) || x.UserName.Contains(key) || x.Email.Contains(key));
                }
            }
            // Newest ids come first, which keeps the paging order stable.
            IPagers<User> data = list.OrderByDescending(u => u.Id).ToPagers(pageIndex, pageSize);
            return ToJson(true, "", @"Success", data, null);
        }

        /// <summary>
        /// Returns a flag for each fixed authority code, each checked with scope 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] [HttpGet] public ActionResult GetAuthData(MemberShip user) { var result = new
        {
            HasAuth9903001 = user.HasAuthorize(9903001L, 0L, AuthCheckBehavior.Return),
            HasAuth9902000 = user.HasAuthorize(9902000L, 0L, AuthCheckBehavior.Return),
            HasAuth9903002 = user.HasAuthorize(9903002L, 0L, AuthCheckBehavior.Return),
            HasAuth921 = user.HasAuthorize(921L, 0L, AuthCheckBehavior.Return),
            HasAuth924 = user.HasAuthorize(924L, 0L, AuthCheckBehavior.Return),
            HasAuth926 = user.HasAuthorize(926L, 0L, AuthCheckBehavior.Return),
            HasAuth9070000 = user.HasAuthorize(9070000L, 0L, AuthCheckBehavior.Return),
            HasAuth925 = user.HasAuthorize(925L, 0L, AuthCheckBehavior.Return)
        }; return ToJson(true, "", @"Success", result, null); }

        /// <summary>
        /// Returns every email interface ordered by id, with no paging.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] [HttpGet] public ActionResult GetEmailInterface(ICBCRMQueryFactory factory) { var list = factory.Create<EmailInterface>(false, null).OrderBy(x => x.Id); return ToJson(true, "", @"Success", list, null); }
    }
}
