/*
 * Counts, for one user, the records they created in eight business areas within a requested date
 * range, and again within that range shifted back one month or one year, then returns both sets of
 * counts together. The user is the author of the daily report named by id, or the signed-in member
 * when no id is given. The range is first widened to whole days and the report type then picks the
 * shift. Only after both steps do the sixteen count queries run, each one excluding recycled
 * records.
 */
using MELVABEX.Controllers;
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;
using System.Data;

namespace MELVABEX.Controllers
{
    public partial class OfficeController : BaseController
    {
        /// <summary>
        /// 日报-获取请求后台日执行情况统计
        /// </summary>       
        /// <param name="factory"></param>
        /// <param name="memberShip"></param>
        /// <param name="id">日报id</param>
        /// <param name="startTime">查询开始时间</param>
        /// <param name="endTime">查询结束时间</param>
        /// <returns></returns>
        public ActionResult DailyReportGetRelatedSumData(ICBCRMQueryFactory factory, MemberShip memberShip, DateTime startTime, DateTime endTime, int reportTypeId, long id = 0)
        {
            // uid is set on both branches before any query runs, and every count below filters on
            // it.
            long uid;
            if (id > 0)
            {
                //日报
                var dailyReport = factory.Create<DailyReport>()
                    .Where(x => x.Id == id)
                    .FirstOrDefault();

                // An id that matches no report ends the request here with a failure result, before
                // the report type is checked.
                if (dailyReport == null)
                {
                    return ToJson(false, "", "", null, null);
                }

                uid = dailyReport.AddBy.Id;
            }
            else
            {
                // An id of zero or less, which is the default, falls back to the signed-in member,
                // so callers read their own figures.
                uid = memberShip.Current.Id;
            }

            #region 获取时间
            // The start drops its time of day so the inclusive >= comparisons begin at midnight.
            startTime = startTime.Date;
            // The end moves to the last millisecond of its day, so a request ending at 14:00 on
            // day D covers records up to D 23:59:59.999 and the inclusive <= comparisons below
            // keep that whole day.
            endTime = endTime.Date.AddDays(1).AddMilliseconds(-1);

            DateTime lastStartTime;
            DateTime lastEndTime;

            // Only types 3 and 4 are handled, and any other value, including 1 and 2, returns a
            // failure. So both previous-period variables are always assigned when the queries run.
            switch (reportTypeId)
            {
                case 3: //月报（日志类型 1 日报、2 周报、3 月报）
                    // AddMonths clamps the day to the target month's length and keeps the time, so
                    // a range from the 1st to the 31st becomes the 1st to the 30th when the
                    // previous month has 30 days.
                    lastStartTime = startTime.AddMonths(-1);
                    lastEndTime = endTime.AddMonths(-1);
                    break;

                case 4: //年报
                    // Shifts both ends back a year, and AddYears likewise turns the 29th of
                    // February into the 28th in a non-leap year.
                    lastStartTime = startTime.AddYears(-1);
                    lastEndTime = endTime.AddYears(-1);
                    break;

                default:
                    return ToJson(false, "不支持的报表类型", "", null, null);
            }
            #endregion


            #region 客户情况
            //客户情况
            var totalCustomers = factory.Create<Customer>()
                .Where(x => !x.InRecycleBin).Count(x => x.Owner == uid && x.AddTime >= startTime && x.AddTime <= endTime);

            //跟进情况
            var totalFollowUps = factory.Create<FollowUp>()
                .Where(x => !x.InRecycleBin).Count(x => x.AddBy.Id == uid && x.AddTime >= startTime && x.AddTime <= endTime);

            //服务情况
            var totalCusServices = factory.Create<CusServices>()
                .Where(x => !x.InRecycleBin).Count(x => x.AddBy.Id == uid && x.AddTime >= startTime && x.AddTime <= endTime);

            //投诉情况
            var totalComplaints = factory.Create<Complaints>()
                .Where(x => !x.InRecycleBin).Count(x => x.AddBy.Id == uid && x.AddTime >= startTime && x.AddTime <= endTime);
            #endregion

            #region 合同情况
            //合同情况
            var totalContracts = factory.Create<Contract>()
                .Where(x => !x.InRecycleBin).Count(x => x.AddBy.Id == uid && x.AddTime >= startTime && x.AddTime <= endTime);

            //交往情况
            var totalCalls = factory.Create<Calls>()
                .Where(x => !x.InRecycleBin).Count(x => x.EmployeeId == uid && x.CallsTime >= startTime && x.CallsTime <= endTime);
            #endregion

            #region 销售情况
            //销售情况
            var totalSalesOpps = factory.Create<SalesOpportunities>()
                .Where(x => !x.InRecycleBin).Count(x => x.AddBy.Id == uid && x.AddTime >= startTime && x.AddTime <= endTime);

            //报价情况
            var totalDocumentary = factory.Create<DocumentaryOffer>()
                .Where(x => !x.InRecycleBin).Count(x => x.AddBy.Id == uid && x.AddTime >= startTime && x.AddTime <= endTime);
            #endregion

            #region 上期销售情况
            //上期销售情况
            var LastTotalSalesOpps = factory.Create<SalesOpportunities>()
                .Where(x => !x.InRecycleBin).Count(x => x.AddBy.Id == uid && x.AddTime >= lastStartTime && x.AddTime <= lastEndTime);

            //上期报价情况
            var LastTotalDocumentary = factory.Create<DocumentaryOffer>()
                .Where(x => !x.InRecycleBin).Count(x => x.AddBy.Id == uid && x.AddTime >= lastStartTime && x.AddTime <= lastEndTime);
            #endregion

            #region 上期合同情况
            //上期合同情况
            var LastTotalContracts = factory.Create<Contract>()
                .Where(x => !x.InRecycleBin).Count(x => x.AddBy.Id == uid && x.AddTime >= lastStartTime && x.AddTime <= lastEndTime);

            //上期交往情况
            var LastTotalCalls = factory.Create<Calls>()
                .Where(x => !x.InRecycleBin).Count(x => x.EmployeeId == uid && x.CallsTime >= lastStartTime && x.CallsTime <= lastEndTime);
            #endregion

            #region 上期客户情况
            //上期客户情况
            var LastTotalCustomers = factory.Create<Customer>()
                .Where(x => !x.InRecycleBin).Count(x => x.Owner == uid && x.AddTime >= lastStartTime && x.AddTime <= lastEndTime);
            //上期跟进情况
            var LastTotalFollowUps = factory.Create<FollowUp>()
                .Where(x => !x.InRecycleBin).Count(x => x.AddBy.Id == uid && x.AddTime >= lastStartTime && x.AddTime <= lastEndTime);

            //上期服务情况
            var LastTotalCusServices = factory.Create<CusServices>()
                .Where(x => !x.InRecycleBin).Count(x => x.AddBy.Id == uid && x.AddTime >= lastStartTime && x.AddTime <= lastEndTime);

            //上期投诉情况
            var LastTotalComplaints = factory.Create<Complaints>()
                .Where(x => !x.InRecycleBin).Count(x => x.AddBy.Id == uid && x.AddTime >= lastStartTime && x.AddTime <= lastEndTime);
            #endregion

            // The anonymous type takes each property name from its local variable, so renaming a
            // variable renames the matching field in the response. Current and previous counts sit
            // in pairs: customers are matched by Owner and calls by EmployeeId and CallsTime, and
            // all the others by AddBy and AddTime.
            var result = new
            {
                //客户情况
                totalCustomers,
                LastTotalCustomers,

                //服务情况
                totalCusServices,
                LastTotalCusServices,

                //跟进情况
                totalFollowUps,
                LastTotalFollowUps,

                //销售情况
                totalSalesOpps,
                LastTotalSalesOpps,

                //报价情况
                totalDocumentary,
                LastTotalDocumentary,

                //合同情况
                totalContracts,
                LastTotalContracts,

                //投诉情况
                totalComplaints,
                LastTotalComplaints,

                //交往情况
                totalCalls,
                LastTotalCalls
            };

            // A successful result wraps the counts under a records property.
            return ToJson(true, "", "", new { records = result }, null);
        }
    }
}
