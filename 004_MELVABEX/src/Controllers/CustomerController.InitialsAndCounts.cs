/*
 * Serves two JSON endpoints for customer data, and both branch on Global.DATABASE_TYPE.
 * GetContactsFirstName runs a filtered contacts query through the factory and reduces it to name
 * initials. TopCount builds a three-part UNION ALL count query as raw SQL, runs it through
 * factory.NRepository and maps the result rows, by position, to named counts. Every response goes
 * through ToJson with a success flag of true.
 */
using System;
using System.Data;
using System.Linq;
using System.Web.Mvc;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.LinqToHqlProvider;
using Spring.Context.Support;
using System.Runtime.CompilerServices;

namespace MELVABEX.Controllers
{
    public partial class CustomerController:BaseController
    {
        /// <summary>
        /// 根据联系人姓名获取首字母
        /// </summary>
        /// <param name="curr"></param>
        /// <param name="factory"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult GetContactsFirstName(MemberShip curr, ICBCRMQueryFactory factory)
        {
            // Keeps only contacts that are out of the recycle bin, whose customer is out of the
            // bin, open and has a nonzero owner type, and that have a non-empty initial.
            var query = factory.Create<Contacts>(false, new DataAuthAdapterMetaData(1030000, "Belong"))

                                .Where(u => u.InRecycleBin == false
                                            && u.Customer.InRecycleBin == false 
                                            && u.Customer.OwnerType != 0 
                                            && u.Customer.IsOpen == true 
                                            && u.FirstNameLetter != null 
                                            && u.FirstNameLetter != "");
            if (Global.DATABASE_TYPE == "sqlserver")
            {
                // Ranks initials by contact count in the database, keeps the top four, then sorts
                // those alphabetically in memory. For example, counts A=9, B=2, C=7, D=5 and E=1
                // give A, C, D, B, which are returned as A, B, C, D.
                var firstNames = query.GroupBy(u => u.FirstNameLetter)
                           .Select(u => new
                           {
                               fn = u.Key,
                               count = u.Count()
                           })
                           .OrderByDescending(u => u.count).Take(4)
                           .ToList()
                           .OrderBy(u => u.fn)
                           .Select(u => new { firstName = u.fn })
                           .ToList();
                return this.ToJson(true, "", "", firstNames);
            }
            else
            {
                // On other databases this returns distinct name and initial pairs with no ranking,
                // and the JSON field names differ from the SQL Server branch.
                var firstNames = query.QueryGroupBy(u => new { u.FirstName, u.FirstNameLetter })
                          .Select(u => new { u.FirstName, u.FirstNameLetter })
                          .ToList();
                return this.ToJson(true, "", "", firstNames);
            }

        }

        /// <summary>
        /// 获取客户数量统计
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="memberShip"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpGet]
        [SysLogFilter("查看客户桌面统计数据", 0)]
        public ActionResult TopCount(ICBCRMQueryFactory factory, MemberShip memberShip)
        {
            long userId = memberShip.Current.Id;
            // After formatting, the overlap test on single-element arrays is true only when
            // owner_id equals the user id.
            string userIdWhere1 = "where owner_type = 2 and ARRAY[{0}] && ARRAY[owner_id] ";
            string userIdWhere2 = "where owner_type = 2 and ARRAY[{0}] && ARRAY[owner_role_group_id] ";
            string roleGroupIdWhere = " and in_recycle_bin = 0";
            roleGroupIdWhere = string.Format(roleGroupIdWhere, userId);
            userIdWhere1 = string.Format(userIdWhere1, userId);
            userIdWhere2 = string.Format(userIdWhere2, userId);
            // The {0} table prefix stays unfilled until the final Format below. The trailing
            // "union all" needs the third select that both branches append.
            string sql = "select count(id) from {0}Customer "+ userIdWhere2+ roleGroupIdWhere + " union all " +
                        "select count(id) from {0}Customer "+ userIdWhere1 + roleGroupIdWhere + " union all";

            if (Global.DATABASE_TYPE != DatabaseType.SQLServer)
            {
                // Counts rows that are in the bin, have is_open = 2, or are owner_type 2 and match
                // the user on neither owner nor role group.
                sql += " select count(id) from {0}Customer where in_recycle_bin = 1 or is_open = 2 or (owner_type = 2 and NOT(ARRAY[{1}] && ARRAY[owner_id]) and NOT(ARRAY[{1}] && ARRAY[owner_role_group_id])) ";
            }
            else
            {
                // Stands in for the array test with substring LIKE matching against the user id
                // followed by a comma.
                sql += " select count(Id) from {0}Customer where in_recycle_bin = 1 or is_open = 2 or (owner_type = 2 and '{1}'+',' NOT like '%'+owner_id+'%' and '{1}'+','  NOT LIKE '%'+owner_role_group_id+'%') ";
            }

            // Fills {0} with the table prefix and {1} with the user id.
            sql = string.Format(sql, Global.DATABASE_PREFIX, userId);

            DataSet ds = factory.NRepository.Find(sql);
            if (ds == null || ds.Tables.Count == 0)
            {
                return ToJson(true, "", "", new { });
            }
            // Row order follows the union order: the role-group match, then the owner match, then
            // the third count.
            DataTable table = ds.Tables[0];

            var result = new 
            {
                MyPotentialCount = table.Rows[0][0].ToString(),
                MyCustomerCount = table.Rows[1][0].ToString(),
                PublicPotentialCount = table.Rows[2][0].ToString(),
                CustomerCount = table.Rows.Count > 3 ? table.Rows[3][0].ToString() : string.Empty,
                DelayCustomerCount = table.Rows.Count > 4 ? table.Rows[4][0].ToString() : string.Empty,
                ContractCustomerCount = table.Rows.Count > 5 ? table.Rows[5][0].ToString() : string.Empty,
                ORurchaseCustomerCount = table.Rows.Count > 6 ? table.Rows[6][0].ToString() : string.Empty
            };

            return this.ToJson(true, "", "", result);
        }
    }
}
