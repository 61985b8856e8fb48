/*
 * Supplies customer dashboard data and customer access checks. TopCharts joins several SQL
 * statements into one batch, runs it once, and maps the result tables by position (0 to 5) into
 * category counts, owner totals, follow-up days and two line series, all returned as JSON.
 * GetProxyArea lists channel areas that are not in the recycle bin, optionally filtered by a name
 * substring. authCustomerEntity decides access to a customer by checking, in order: super admin,
 * the company-type rule, owner or open flag, the share list, then a permission code mapped from
 * the category.
 */
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using FluentValidation;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Utility;
using Brivenex.QDF.LinqToHqlProvider;
using System.Text;





namespace MELVABEX.Controllers
{
    public partial class CustomerController : BaseController
    {
        #region  客户桌面图表数据

        /// <summary>
        /// 客户桌面图表统计数据
        /// </summary>
        /// <returns></returns>
        [SysLogFilter("查看客户桌面图表统计数据")]
        [HttpGet]
        public ActionResult TopCharts(ICBCRMQueryFactory factory, MemberShip memberShip)
        {
            // The current member's id limits the category filter (Category.Pid), the follow-up
            // query and the trend queries.
            long memberId = memberShip.Current.Id;
            string categoryWhere = string.Format(" and Categorycustomerid in (select id from Category where Pid={0}) ", memberId);
            // Both strings from GetSqlIn are placed inside SQL IN (...) clauses for the member and
            // department totals.
            string memberIn = GetSqlIn(memberShip, 2020904L);
            string departmentIn = GetSqlIn(memberShip, 2020905L);

            // A non-super-admin with no list falls back to their own id. A super admin keeps
            // whatever GetSqlIn returned.
            if (string.IsNullOrEmpty(memberIn) && !memberShip.IsSuperAdmin)
                memberIn = string.Format("{0}", memberShip.Current.Id);

            if (string.IsNullOrEmpty(departmentIn) && !memberShip.IsSuperAdmin)
                departmentIn = string.Format("{0}", memberShip.Current.Id);

            // The {0} placeholder names the count column, so the reader can fetch it by that
            // alias. The ifnull turns an empty sum into 0.
            string countSql = "select count(*) as {0},count(distinct OwnerMemberID) as members,ifnull(sum(financialagreeamont),0) as amount from customer where inrecyclebin=0 and OwnerMemberID in ({1});";
            // Each semicolon-ended statement becomes one DataTable, in append order. The Tables[n]
            // indexes below depend on this order.
            StringBuilder sb = new StringBuilder();

            //客户总数量
            sb.Append("select count(*) ,name from customer ");
            sb.Append("where inrecyclebin=0 ");
            sb.AppendFormat("{0}", categoryWhere);
            // One row per customer name. The reader fetches the column by its literal header
            // "count(*)".
            sb.Append(" group by name;");

            //我的客户
            sb.AppendFormat(countSql, "myCustomer", memberIn);
            // The same template with the department list yields Tables[2], read through the
            // "deptCustomer" alias.
            sb.AppendFormat(countSql, "deptCustomer", departmentIn);

            //待跟进
            sb.Append("select g.name,ifnull(sum(g.callAfterDays),0) callAfterDays from (");
            // TIMESTAMPDIFF gives whole days from TrackTime to now. Customers with no log get
            // null, which the outer ifnull(sum) turns into 0.
            sb.AppendLine("select c.OwnerMemberID,c.CategoryCustomerId,TIMESTAMPDIFF(day,a.TrackTime,now()) callAfterDays,t.name");
            // This derived table orders action logs by descending id, then groups them by owner
            // and customer.
            sb.AppendLine(" from (select a.* from (select * from Actionlog order by id desc) a group by OwnerMemberID,customerid) a");
            // The right join keeps every non-recycled customer, even one with no action log.
            sb.AppendLine(" right join Customer c on a.customerid= c.id left join Category t on c.CategoryCustomerId=t.id where c.inrecyclebin=0) g");
            // Only the current member's customers count, and the totals are grouped per category.
            sb.AppendFormat(" where g.OwnerMemberID={0}", memberId);
            sb.Append(" group by g.CategoryCustomerId,g.name;");

            //客户趋势图
            long sqlparam = 10107L;
            List<long> sqlparams = new List<long> { memberId };
            // Flag 0 and flag 1 produce Tables[4] and Tables[5], read as the "new" and "followed"
            // series.
            sb.Append(CommonMethod.SqlBulider(sqlparam, sqlparams, 0));
            sb.Append(CommonMethod.SqlBulider(sqlparam, sqlparams, 1));

            // The whole batch runs in a single call.
            DataSet ret = factory.Create().RunSql(sb.ToString());

            //客户数量统计
            List<object> numberArray = new List<object>();

            //我的客户
            object myCustomer = new object();

            List<object> waitlog = new List<object>();

            //客户趋势图
            List<SaleGrowUpLine> quantityCurve = new List<SaleGrowUpLine>();

            // With no result, every collection stays empty and myCustomerCount is a bare object.
            if (ret != null && ret.Tables.Count > 0)
            {
                DataTable dt = ret.Tables[0];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    numberArray.Add(new
                    {
                        category = dt.Rows[i]["name"].ToString(),
                        column_1 = dt.Rows[i]["count(*)"].ToString()
                    });
                }

                dt = ret.Tables[1];
                DataTable dtDept = ret.Tables[2];
                // The count queries have no GROUP BY, so each returns exactly one row and Rows[0]
                // exists.
                myCustomer = new
                {
                    myCount = Convert.ToInt32(dt.Rows[0]["myCustomer"]),
                    memberCount = Convert.ToInt32(dt.Rows[0]["members"]),
                    amount = Convert.ToDecimal(dt.Rows[0]["amount"]),
                    deptCount = Convert.ToDecimal(dtDept.Rows[0]["deptCustomer"])
                };

                // Tables[3] holds the summed waiting days per category.
                dt = ret.Tables[3];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    waitlog.Add(new
                    {
                        category = dt.Rows[i]["name"],
                        column_1 = Convert.ToDecimal(dt.Rows[i]["callAfterDays"])
                    });
                }

                DataTable dtNew = ret.Tables[4];
                DataTable dtFollow = ret.Tables[5];

                SaleGrowUpLine newLine = new SaleGrowUpLine();
                newLine.seriesname = "新增客户";
                newLine.type = "line";
                // The line's data is cast to List<object> and passed with the table to SetValues,
                // and the result is assigned back.
                newLine.data = CommonMethod.SetValues((List<object>)newLine.data, dtNew);
                quantityCurve.Add(newLine);

                SaleGrowUpLine followLine = new SaleGrowUpLine();
                followLine.seriesname = "跟进客户";
                followLine.type = "line";
                followLine.data = CommonMethod.SetValues((List<object>)followLine.data, dtFollow);
                quantityCurve.Add(followLine);
            }

            // The JSON keys are CateList, myCustomerCount, WaitToFollow and quantityCurve.
            return ToJson(true, "", "200", new
            {
                CateList = numberArray,
                myCustomerCount = myCustomer,
                WaitToFollow = waitlog,
                quantityCurve = quantityCurve
            }, null);
        }

        #endregion

        #region 代理区域

        [SysLogFilter("查看代理区域")]
        [HttpGet]
        public ActionResult GetProxyArea(string name, ICBCRMQueryFactory factory)
        {
            // Unnamed areas are excluded, so the Contains filter below never runs on a null Name.
            var x = from u in factory.Create<ChannelArea>()
                    where !u.InRecycleBin && u.Name != null
                    select u;

            // A null or empty name returns every matching area.
            if (!string.IsNullOrEmpty(name))
                x = x.Where(u => u.Name.Contains(name));

            var item = x.ToList();
            // The writer delegate is created on the first call and stored in the field for reuse.
            if (cachedAreaParentWriter == null)
                cachedAreaParentWriter = WriteAreaParentId;
            return ToJson(true, "", "200", item, cachedAreaParentWriter);
        }
        #endregion

        /// <summary>
        /// 客户权限处理
        /// </summary>
        /// <param name="model">客户model</param>
        /// <returns>结果</returns>
        bool authCustomerEntity(Customer model, MemberShip curr)
        {
            // Maps SuperiorCategoryId to the permission code that is checked. The map is rebuilt
            // on every call.
            var tokenInfo = new Dictionary<long, long>();
            tokenInfo.Add(10132L, 1020400L);
            tokenInfo.Add(10107L, 1020100L);
            tokenInfo.Add(10103L, 1020200L);
            tokenInfo.Add(10131L, 1020300L);
            tokenInfo.Add(10133L, 1020500L);
            tokenInfo.Add(10134L, 1020600L);
            tokenInfo.Add(11170L, 1020800L);
            var result = curr.IsSuperAdmin;
            //数据为null
            var tmp = model.Owner.HasValue ? model.Owner.Value : 0L;
            var ownerId = tmp;

            // Company-type customers pass only for a super admin or a holder of 1020990. Ownership
            // and sharing are not considered here.
            if (model.Owner == Customer.COMPANYTYPE)
            {
                if (!result)
                    result = curr.HasAuthorize(1020990L, ownerId, AuthCheckBehavior.Return);
                return result;
            }

            // 自己负责的客户有权限
            if (ownerId == curr.Current.Id || model.IsOpen)
                result = true;

            // 共享人有权限
            if (!result && model.ShareTo != null && model.ShareTo.Contains(curr.Current.Id))
                result = true;

            // Last resort is the category lookup. For example, category 10107 checks code 1020100
            // against ownerId. An unmapped category leaves the result false.
            if (!result && model.SuperiorCategoryId.HasValue)
            {
                var id = model.SuperiorCategoryId.Value;
                if (tokenInfo.ContainsKey(id))
                    result = curr.HasAuthorize(tokenInfo[id], ownerId, AuthCheckBehavior.Return);
            }
            return result;
        }

    }
}
