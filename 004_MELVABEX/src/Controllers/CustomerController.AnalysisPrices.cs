/*
 * Builds chart data and member grade details for one customer, and holds helpers for the ownership
 * check and for collecting customer ids linked through SuperiorCategoryId. Both actions first
 * check a feature permission, then load the customer. Access is then limited to users authorized
 * for the customer's category and owner, to its owner, or to members it is shared with. Analysis
 * picks SQL text by dateType and appends formatted statements into two batches, price sums and
 * distinct order counts. Each batch runs through factory.Repository.Find and fills one of two
 * ChartDataModel objects, which are returned together as JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Data;
using System.Runtime.CompilerServices;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using MELVABEX.Utility;
using System.Text;
using System.Linq.Expressions;
using MELVABEX.Models;

// 客户管理
namespace MELVABEX.Controllers
{
    /// <summary>
    /// 客户管理 控制器
    /// </summary>
    public partial class CustomerController : BaseController
    {
        /// <summary>
        /// 客户分析
        /// </summary>
        /// <param name="factory"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SysLogFilter("查看客户分析")]
        public ActionResult Analysis(ICBCRMQueryFactory factory, MemberShip memberShip, long id/*客户id*/,
            int? dateType, DateTime? startDate, DateTime? endDate, int? dateType2, DateTime? startDate2, DateTime? endDate2/*比较时间区间的日期区间*/, bool compare/*是否进行比较*/)
        {
            // The feature permission is checked before any database read, so a user without it
            // gets the error and the customer is never looked up.
            if (!memberShip.HasAuthorize(308, 0, AuthCheckBehavior.Return)) { return ToJson(false, "错误：你没有访问权限"); }
            // 约束
            Customer customer = factory.Create<Customer>().Where(p => p.Id == id).FirstOrDefault();
            // An unknown customer id ends the request with an error JSON rather than an exception.
            if (customer == null) { return ToJson(false, "错误：没有此客户"); }
            long mid = memberShip.Current.Id;
            // Access is granted when any one of three conditions holds. HasAuthorize may accept
            // the customer's category and owner, with a null for either passed as 0. OwnerCustomer
            // may report the session user as owner. Or ShareTo may contain mid; a null ShareTo
            // counts as not shared.
            if (!memberShip.HasAuthorize(customer.SuperiorCategoryId ?? 0, customer.Owner ?? 0, AuthCheckBehavior.Return)
                && !OwnerCustomer(customer) && (customer.ShareTo == null || customer.ShareTo.IndexOf(mid) == -1))
            {
                return ToJson(false, "错误：你没有访问权限");
            }
            // A missing dateType falls into the per-day branch of cases 1 and 2. A value outside 1
            // to 5 reaches the default case, which returns an error before any query runs.
            if (dateType == null) { dateType = 1; }
            DateTime now = DateTime.Now;
            // If either bound is missing, both are replaced by the current calendar month, so a
            // single supplied bound is discarded. The start is the 1st at 00:00:00 and the end is
            // one second before the next month begins. In a 30-day month that is the 30th at
            // 23:59:59.
            if (!startDate.HasValue || !endDate.HasValue)
            {
                startDate = new DateTime(now.Year, now.Month, 1);
                endDate = startDate.Value.AddMonths(1).AddSeconds(-1);
            }
            if (compare)
            {
                // The comparison range has no default, so comparing requires both startDate2 and
                // endDate2. Without compare, neither is checked.
                if (!startDate2.HasValue || !endDate2.HasValue) { return ToJson(false, "错误：没有设置进行比较的时间区间"); }
            }
            // sql collects the price statements for model1 and sql2 the order-count statements for
            // model2. Each statement ends with a semicolon, so the appended statements form one
            // batch per builder.
            StringBuilder sql = new StringBuilder();
            StringBuilder sql2 = new StringBuilder();
            ChartDataModel model1 = new ChartDataModel();
            ChartDataModel model2 = new ChartDataModel();
            model1.chart.caption = "订单价格分析趋势图";
            model2.chart.caption = "订单数量分析趋势图";
            // With compare, the label list has six entries instead of three. The series list has
            // four names instead of two, each base name followed by its comparison name.
            List<string> categories = compare ? new List<string>() { "", "年初", "", "年初", "", "年初" } : new List<string>() { "", "年初", "" };
            List<string> dataseries = compare ? new List<string>() { "订单价格", "订单价格对比", "促成价格", "促成价格对比" } : new List<string>() { "订单价格", "促成价格" };
            string category_sql = "";
            string data_sql = "";
            ChartTimeInterval interval;
            // Each branch assigns interval and appends its statements in a fixed order. For each
            // builder the status 0 statement comes before the status 1 statement, and each is
            // followed by its comparison copy when compare is set.
            switch (dateType)
            {
                case 1:
                case 2:
                    interval = ChartTimeInterval.m;
                    // category_sql is set only in cases 1, 2 and 5. In cases 3 and 4 it stays
                    // empty when passed to initTime.
                    category_sql =
         @"SELECT anyElement(bb.title) category,[{0:yyyy-MM-dd}] dt 
    FROM ips_membergrade bb 
    LEFT JOIN ips_membergrade b ON b.parentid=bb.id AND b.path LIKE bb.path+'/%#' 
    WHERE bb.isvalid=1 AND b.isvalid=1
    GROUP BY toDayOfMonth(now())
    ORDER BY toDayOfMonth(now()) DESC 
    LIMIT 1 , 2 ";

                    // Sums detail prices of the customer's status 0 orders per calendar day and
                    // per parent grade title bb.realtitle. The bounds are written as yyyy-MM-dd,
                    // with the end padded to 23:59:59, so whole days are covered whatever time the
                    // DateTime held. An endDate of the 30th at 23:59:59 still becomes the 30th at
                    // 23:59:59. id is a long and is written as a plain number.
                    data_sql =
            @"    SELECT bb.realtitle dataseriesname,d.category,sum(d.price) sumPrice
                FROM ips_detail d 
				INNER JOIN ips_orderform f ON f.id=d.orderformid
                INNER JOIN IPS_Product p ON p.id=d.productid
                LEFT JOIN ips_memberGrade b ON b.id=f.customergrade 
                LEFT JOIN ips_memberGrade bb ON b.parentid=bb.id AND f.customergrade LIKE bb.path+'/%#' 
                WHERE  d.isvalid=1 AND f.isvalid=1 AND bb.isvalid=1 AND b.isvalid=1 AND f.customerId={0} AND f.status=0 AND f.createDate>='{1:yyyy-MM-dd}' AND f.createDate<='{2:yyyy-MM-dd} 23:59:59'
                GROUP BY toYear(f.createDate), toMonth(f.createDate) ,toDayOfMonth(f.createDate)  , bb.realtitle
                ORDER BY toYear(f.createDate) DESC, toMonth(f.createDate) DESC ,toDayOfMonth(f.createDate) DESC;";
                    sql.AppendFormat(data_sql, id, startDate, endDate);
                    // The comparison copy is the same statement with the second range substituted,
                    // appended directly after the first.
                    if (compare) { sql.AppendFormat(data_sql, id, startDate2, endDate2); }

                    // Same per-day grouping, but for status 1 orders, with the total multiplied by
                    // 0.9. Details summing to 1000 report 900.
                    data_sql =
             @"SELECT bb.realtitle dataseriesname,p.category,sum(d.price)*0.9 sumPrice
                FROM ips_detail d 
                INNER JOIN ips_orderform f ON f.id=d.orderformid
                INNER JOIN IPS_Product p ON p.id=d.productid
                LEFT JOIN ips_memberGrade b ON b.id=f.customergrade 
                LEFT JOIN ips_memberGrade bb ON b.parentid=bb.id AND f.customergrade LIKE bb.path+'/%#' 
                WHERE  d.isvalid=1 AND f.isvalid=1 AND bb.isvalid=1 AND b.isvalid=1 AND f.customerId={0} AND f.status=1 AND f.createDate>='{1:yyyy-MM-dd}' AND f.createDate<='{2:yyyy-MM-dd} 23:59:59'
                GROUP BY toYear(f.createDate), toMonth(f.createDate)  , toDayOfMonth(f.createDate), bb.realtitle
                ORDER BY toYear(f.createDate) DESC, toMonth(f.createDate) DESC ,toDayOfMonth(f.createDate) DESC;";
                    sql.AppendFormat(data_sql, id, startDate, endDate);
                    if (compare) { sql.AppendFormat(data_sql, id, startDate2, endDate2); }

                    data_sql = "";
                    sql.AppendFormat(data_sql, id, startDate, endDate);
                    if (compare) { sql.AppendFormat(data_sql, id, startDate2, endDate2); }

                    // The count statements go into sql2. count(DISTINCT f.id) counts each order
                    // once even when several of its detail rows are joined in, so one order with
                    // three details counts as 1.
                    data_sql =
             @"SELECT bb.realtitle dataseriesname,p.category,count(DISTINCT f.id) sumOrder
                FROM ips_detail d 
                INNER JOIN ips_orderform f ON f.id=d.orderformid
                INNER JOIN IPS_Product p ON p.id=d.productid
                LEFT JOIN ips_memberGrade b ON b.id=f.customergrade 
                LEFT JOIN ips_memberGrade bb ON b.parentid=bb.id AND f.customergrade LIKE bb.path+'/%#' 
                WHERE  d.isvalid=1 AND f.isvalid=1 AND bb.isvalid=1 AND b.isvalid=1 AND f.customerId={0} AND f.status=0 AND f.createDate>='{1:yyyy-MM-dd}' AND f.createDate<='{2:yyyy-MM-dd} 23:59:59'
                GROUP BY toYear(f.createDate), toMonth(f.createDate)  , toDayOfMonth(f.createDate), bb.realtitle
                ORDER BY toYear(f.createDate) DESC, toMonth(f.createDate) DESC ,toDayOfMonth(f.createDate) DESC;";
                    sql2.AppendFormat(data_sql, id, startDate, endDate);
                    if (compare) { sql2.AppendFormat(data_sql, id, startDate2, endDate2); }

                    // Same per-day distinct order count, restricted to status 1 orders.
                    data_sql =
             @"SELECT bb.realtitle dataseriesname,p.category,count(DISTINCT f.id) sumOrder
                FROM ips_detail d 
                INNER JOIN ips_orderform f ON f.id=d.orderformid
                INNER JOIN IPS_Product p ON p.id=d.productid
                LEFT JOIN ips_memberGrade b ON b.id=f.customergrade 
                LEFT JOIN ips_memberGrade bb ON b.parentid=bb.id AND f.customergrade LIKE bb.path+'/%#' 
                WHERE  d.isvalid=1 AND f.isvalid=1 AND bb.isvalid=1 AND b.isvalid=1 AND f.customerId={0} AND f.status=1 AND f.createDate>='{1:yyyy-MM-dd}' AND f.createDate<='{2:yyyy-MM-dd} 23:59:59'
                GROUP BY toYear(f.createDate), toMonth(f.createDate)  , toDayOfMonth(f.createDate), bb.realtitle
                ORDER BY toYear(f.createDate) DESC, toMonth(f.createDate) DESC ,toDayOfMonth(f.createDate) DESC;";
                    sql2.AppendFormat(data_sql, id, startDate, endDate);
                    if (compare) { sql2.AppendFormat(data_sql, id, startDate2, endDate2); }

                    break;
                case 3:
                case 4:
                    interval = dateType == 3 ? ChartTimeInterval.y : ChartTimeInterval.y;

                    // The yearly statements filter on toYear(now()) instead of the supplied range
                    // and contain only {0}. AppendFormat ignores the extra date arguments passed
                    // to it. Rows are grouped per year and parent grade title.
                    data_sql =
           @"SELECT bb.realtitle dataseriesname,d.category ,sum(d.price) sumPrice
FROM ips_detail d 
INNER JOIN ips_orderform f ON f.id=d.orderformid
INNER JOIN IPS_Product p ON p.id=d.productid
LEFT JOIN ips_memberGrade b ON b.id=f.customergrade
LEFT JOIN ips_memberGrade bb ON b.parentid=bb.id AND f.customergrade LIKE bb.path+'/%#' 
WHERE d.isvalid=1 AND f.isvalid=1 AND bb.isvalid=1 AND b.isvalid=1 AND f.customerId={0} AND f.status=0 AND toYear(f.createDate) =toYear(now())
GROUP BY toYear(f.createDate)  , bb.realtitle
ORDER BY toYear(f.createDate) DESC  ;";
                    sql.AppendFormat(data_sql, id);
                    if (compare) { sql.AppendFormat(data_sql, id, startDate2, endDate2); }

                    // Yearly price sum for status 1 orders, grouped the same way as the status 0
                    // statement above.
                    data_sql =
           @"SELECT bb.realtitle dataseriesname,p.category ,sum(d.price) sumPrice
FROM ips_detail d 
INNER JOIN ips_orderform f ON f.id=d.orderformid
INNER JOIN IPS_Product p ON p.id=d.productid
LEFT JOIN ips_memberGrade b ON b.id=f.customergrade
LEFT JOIN ips_memberGrade bb ON b.parentid=bb.id AND f.customergrade LIKE bb.path+'/%#' 
WHERE d.isvalid=1 AND f.isvalid=1 AND bb.isvalid=1 AND b.isvalid=1 AND f.customerId={0}  AND f.status=1 AND toYear(f.createDate) =toYear(now())
GROUP BY toYear(f.createDate)  , bb.realtitle
ORDER BY toYear(f.createDate) DESC  ;";
                    sql.AppendFormat(data_sql, id);
                    if (compare) { sql.AppendFormat(data_sql, id, startDate2, endDate2); }

                    data_sql = "";
                    sql.AppendFormat(data_sql, id, startDate, endDate);
                    if (compare) { sql.AppendFormat(data_sql, id, startDate2, endDate2); }

                    // Yearly distinct order counts go into sql2, status 0 first and status 1 next.
                    data_sql =
          @"SELECT bb.realtitle dataseriesname,p.category ,count(DISTINCT f.id) sumOrder
FROM ips_detail d 
INNER JOIN ips_orderform f ON f.id=d.orderformid
INNER JOIN IPS_Product p ON p.id=d.productid
LEFT JOIN ips_memberGrade b ON b.id=f.customergrade
LEFT JOIN ips_memberGrade bb ON b.parentid=bb.id AND f.customergrade LIKE bb.path+'/%#' 
WHERE d.isvalid=1 AND f.isvalid=1 AND bb.isvalid=1 AND b.isvalid=1 AND f.customerId={0}  AND f.status=0 AND toYear(f.createDate) =toYear(now())
GROUP BY toYear(f.createDate)  , bb.realtitle
ORDER BY toYear(f.createDate) DESC    ;";
                    sql2.AppendFormat(data_sql, id, startDate, endDate);
                    if (compare) { sql2.AppendFormat(data_sql, id, startDate2, endDate2); }

                    data_sql =
          @"SELECT bb.realtitle dataseriesname,p.category ,count(DISTINCT f.id) sumOrder
FROM ips_detail d 
INNER JOIN ips_orderform f ON f.id=d.orderformid
INNER JOIN IPS_Product p ON p.id=d.productid
LEFT JOIN ips_memberGrade b ON b.id=f.customergrade
LEFT JOIN ips_memberGrade bb ON b.parentid=bb.id AND f.customergrade LIKE bb.path+'/%#' 
WHERE d.isvalid=1 AND f.isvalid=1 AND bb.isvalid=1 AND b.isvalid=1 AND f.customerId={0}  AND f.status=1 AND toYear(f.createDate) =toYear(now())
GROUP BY toYear(f.createDate)  , bb.realtitle
ORDER BY toYear(f.createDate) DESC  ;";
                    sql2.AppendFormat(data_sql, id);
                    if (compare) { sql2.AppendFormat(data_sql, id, startDate2, endDate2); }

                    break;
                case 5:
                    interval = ChartTimeInterval.q;
                    category_sql =
          @"SELECT b.title category,toDayOfYear(now()) dt
    FROM ips_membergrade bb 
    LEFT JOIN ips_membergrade b ON b.parentid=bb.id AND b.path LIKE bb.path+'/%#' 
    WHERE bb.isvalid=1 AND b.isvalid=1
    GROUP BY toDayOfYear(now())
    ORDER BY toDayOfYear(now()) DESC 
    LIMIT 1 , 2";

                    // The quarterly statements keep orders whose creation date falls in the same
                    // quarter and year as now(). They still group per day, as cases 1 and 2 do,
                    // and only {0} is substituted.
                    data_sql =
           @"SELECT bb.realtitle dataseriesname,d.category ,sum(d.price) sumPrice
FROM ips_detail d 
INNER JOIN ips_orderform f ON f.id=d.orderformid
INNER JOIN IPS_Product p ON p.id=d.productid
LEFT JOIN ips_memberGrade b ON b.id=f.customergrade
LEFT JOIN ips_memberGrade bb ON b.parentid=bb.id AND f.customergrade LIKE bb.path+'/%#' 
WHERE d.isvalid=1 AND f.isvalid=1 AND bb.isvalid=1 AND b.isvalid=1 AND f.customerId={0} AND f.status=0 AND toQuarter(f.createDate)=toQuarter(now()) AND toYear(f.createDate)=toYear(now()) 
GROUP BY toYear(f.createDate), toMonth(f.createDate)  , toDayOfMonth(f.createDate), bb.realtitle
ORDER BY toYear(f.createDate) DESC, toMonth(f.createDate) DESC ,toDayOfMonth(f.createDate) DESC;";
                    sql.AppendFormat(data_sql, id);
                    if (compare) { sql.AppendFormat(data_sql, id, startDate2, endDate2); }

                    // Quarterly price sum for status 1 orders, without the 0.9 factor used in the
                    // per-day branch.
                    data_sql =
            @"SELECT bb.realtitle dataseriesname,p.category ,sum(d.price) sumPrice
FROM ips_detail d 
INNER JOIN ips_orderform f ON f.id=d.orderformid
INNER JOIN IPS_Product p ON p.id=d.productid
LEFT JOIN ips_memberGrade b ON b.id=f.customergrade
LEFT JOIN ips_memberGrade bb ON b.parentid=bb.id AND f.customergrade LIKE bb.path+'/%#' 
WHERE d.isvalid=1 AND f.isvalid=1 AND bb.isvalid=1 AND b.isvalid=1 AND f.customerId={0}  AND f.status=1 AND toQuarter(f.createDate)=toQuarter(now()) AND toYear(f.createDate) =toYear(now())
GROUP BY toYear(f.createDate), toMonth(f.createDate)  , toDayOfMonth(f.createDate), bb.realtitle
ORDER BY toYear(f.createDate) DESC, toMonth(f.createDate) DESC ,toDayOfMonth(f.createDate) DESC;";
                    sql.AppendFormat(data_sql, id);
                    if (compare) { sql.AppendFormat(data_sql, id, startDate2, endDate2); }

                    data_sql = "";
                    sql.AppendFormat(data_sql, id, startDate, endDate);
                    if (compare) { sql.AppendFormat(data_sql, id, startDate2, endDate2); }

                    // Quarterly distinct order counts for status 0 and then status 1 orders are
                    // appended to sql2.
                    data_sql =
           @"SELECT bb.realtitle dataseriesname,p.category ,count(DISTINCT f.id) sumOrder
FROM ips_detail d 
INNER JOIN ips_orderform f ON f.id=d.orderformid
INNER JOIN IPS_Product p ON p.id=d.productid
LEFT JOIN ips_memberGrade b ON b.id=f.customergrade
LEFT JOIN ips_memberGrade bb ON b.parentid=bb.id AND f.customergrade LIKE bb.path+'/%#' 
WHERE d.isvalid=1 AND f.isvalid=1 AND bb.isvalid=1 AND b.isvalid=1 AND f.customerId={0}  AND f.status=0 AND toQuarter(f.createDate)=toQuarter(now()) AND toYear(f.createDate) =toYear(now()) 
GROUP BY toYear(f.createDate), toMonth(f.createDate)  , toDayOfMonth(f.createDate), bb.realtitle
ORDER BY toYear(f.createDate) DESC, toMonth(f.createDate) DESC ,toDayOfMonth(f.createDate) DESC;";
                    sql2.AppendFormat(data_sql, id);
                    if (compare) { sql2.AppendFormat(data_sql, id, startDate2, endDate2); }

                    data_sql =
          @"SELECT bb.realtitle dataseriesname,p.category ,count(DISTINCT f.id) sumOrder
FROM ips_detail d 
INNER JOIN ips_orderform f ON f.id=d.orderformid
INNER JOIN IPS_Product p ON p.id=d.productid
LEFT JOIN ips_memberGrade b ON b.id=f.customergrade
LEFT JOIN ips_memberGrade bb ON b.parentid=bb.id AND f.customergrade LIKE bb.path+'/%#' 
WHERE d.isvalid=1 AND f.isvalid=1 AND bb.isvalid=1 AND b.isvalid=1 AND f.customerId={0}  AND f.status=1 AND toQuarter(f.createDate)=toQuarter(now()) AND toYear(f.createDate) =toYear(now()) 
GROUP BY toYear(f.createDate), toMonth(f.createDate)  , toDayOfMonth(f.createDate), bb.realtitle
ORDER BY toYear(f.createDate) DESC, toMonth(f.createDate) DESC ,toDayOfMonth(f.createDate) DESC;";
                    sql2.AppendFormat(data_sql, id);
                    if (compare) { sql2.AppendFormat(data_sql, id, startDate2, endDate2); }
                    break;
                default:
                    return ToJson(false, "错误：不支持的查询条件");
            }
            // Both models receive the same interval, primary date range, yyyy-MM-dd format and
            // category_sql. model1 gets the label list and model2 gets the series-name list built
            // above.
            model1.initTime(interval, startDate.Value, endDate.Value, categories, "yyyy-MM-dd", category_sql);
            model2.initTime(interval, startDate.Value, endDate.Value, dataseries, "yyyy-MM-dd", category_sql);
            var chart2 = model2.chart;
            // Value display is switched off on the order-count chart only; model1's chart is left
            // unchanged here.
            chart2.showValues = "0";
            // Each builder runs as one Repository.Find call, and its DataSet goes to the matching
            // model's setData.
            DataSet data1 = factory.Repository.Find(sql.ToString());
            model1.setData(data1);
            DataSet data2 = factory.Repository.Find(sql2.ToString());
            model2.setData(data2);
            // Both models are returned together, under the names model1 and model2, with a success
            // flag.
            return ToJson(true, "", "", new { model1, model2 });
        }

        /// <summary>
        /// 查看客户享受价格
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="memberShip"></param>
        /// <param name="customerId">客户Id</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SysLogFilter("查看客户享受价格")]
        public ActionResult PriceList(ICBCRMQueryFactory factory, MemberShip memberShip, long customerId)
        {
            // Uses a separate feature permission from Analysis, and it is checked before the
            // customer is loaded.
            if (!memberShip.HasAuthorize(310, 0, AuthCheckBehavior.Return)) { return ToJson(false, "错误：你没有访问权限"); }
            // mid is the signed-in member's id, compared against ShareTo in the access check
            // below.
            long mid = memberShip.Current.Id;
            // 查询客户
            Customer customer = factory.Create<Customer>().Where(p => p.Id == customerId).FirstOrDefault();
            MemberGrade memberGrade = null;
            if (customer == null) { return ToJson(false, "错误：客户不存在"); }

            // Applies the same three-way access rule as Analysis: category and owner
            // authorization, ownership, or a ShareTo entry matching mid.
            if (!memberShip.HasAuthorize(customer.SuperiorCategoryId.Value, customer.Owner.Value, AuthCheckBehavior.Return)
                && !OwnerCustomer(customer) && (customer.ShareTo == null || customer.ShareTo.IndexOf(mid) == -1))
            {
                return ToJson(false, "错误：你没有访问权限");
            }

            // 如果客户有指定会员级别则使用客户的
            long? gid = customer.MemberGrade;
            // A grade lookup runs only when the customer has a MemberGrade id; otherwise
            // memberGrade stays null.
            if (gid.HasValue)
            {
                long gradeId = customer.MemberGrade.Value;
                memberGrade = factory.Create<MemberGrade>()
                    .Where(p => p.Id == gradeId).FirstOrDefault();
            }
            // gname falls back to an empty string when the customer has no grade or the grade id
            // matches no row. gid still carries the stored id, which may be null.
            var data = new { id = customer.Id, name = customer.Name, gid = customer.MemberGrade, gname = memberGrade == null ? "" : memberGrade.Title };
            return ToJson(true, "", "", data);
        }

        /// <summary>Whether the signed-in user is the customer's owner.</summary>
        protected bool OwnerCustomer(Customer customer)
        {
            // Returns false when there is no session identity or no current user. Otherwise it
            // compares Owner with the current user's Id, so a null Owner never matches.
            var curr = MELVABEXSessionManager.Identity();
            return curr != null && curr.Current != null && customer.Owner == curr.Current.Id;
        }

        /// <summary>
        /// 获取当前客户和下属客户的Ids
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected List<long> GetSubIds(ICBCRMQueryFactory factory, long id, long? pid)
        {
            // Builds a single query that scans IPS_CUSTOMER sorted by SuperiorCategoryId and then
            // id. The session variable @pv is seeded with the starting id as a quoted string.
            StringBuilder sql = new StringBuilder();
            sql.Append(@"SELECT id FROM (SELECT * FROM IPS_CUSTOMER
        ORDER BY SuperiorCategoryId, id) products_sorted,
    (SELECT @pv := ");
            sql.AppendFormat(@"'{0}'", id);
            if (pid.HasValue)
            {
                sql.AppendFormat("", pid);
            }
            // For each row whose SuperiorCategoryId appears in the comma list @pv, the assignment
            // appends that row's id to @pv. Rows scanned later can then match as children of
            // customers already found. With @pv at '5', a row with parent 5 and id 9 turns @pv
            // into '5,9'.
            sql.Append(@") initialisation
WHERE toInt64(find_in_set(SuperiorCategoryId, @pv)) > 0 AND @pv := concat(@pv, ',', id)");
            // Only rows with isvalid=1 are kept, ordered by id from highest to lowest.
            sql.Append(" AND isvalid=1 ORDER BY id DESC");
            DataSet ds = factory.Repository.Find(sql.ToString());
            List<long> ids;

            // The list is seeded with 0, so it is never empty. With no matching rows the result is
            // just [0]; otherwise the found ids follow in the query's descending order.
            ids = new List<long>() { 0 };
            if (ds != null && ds.Tables.Count > 0)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    // Each row's first column is parsed as a long. A value that does not parse
                    // throws a FormatException.
                    ids.Add(long.Parse(dr[0].ToString()));
                }
            }
            return ids;
        }
    }
}
