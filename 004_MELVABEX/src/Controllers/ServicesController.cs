/*
 * Builds the service dashboard's JSON summary of calls, complaints, follow-ups and customer
 * services. TopCount loads each entity's non-recycled records through the query factory, each with
 * its own data-auth metadata, and brings them into memory. It then counts each list over four time
 * windows: this month, last month, today and yesterday. For each entity it also works out a
 * day-over-day percentage. Index returns only a success envelope with a fixed message and no data.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.IDAL;
using Brivenex.QDF.LinqToHqlProvider;
using System.Net.Http;
using FluentValidation;
using NHibernate;
using System.Runtime.CompilerServices;

namespace MELVABEX.Controllers
{
    public partial class ServicesController : BaseController
    {
        /// <summary>
        /// Returns a success result through ToJson with the fixed message and null data, so callers
        /// get the envelope only. The SysLogFilter attribute carries the label shown.
        /// </summary>
        [MELVABEX.Utils.SysLogFilter("查看服务工作台")]
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult Index(ICBCRMQueryFactory factory)
        {
            return ToJson(true, "", "cbcrm数智化管理系统开发与服务中心", null, null);
        }

        /// <summary>
        /// All four sections follow one pattern: load the list once, count it over the windows,
        /// guard the rate, then place the counts in a nested anonymous object for ToJson. Every
        /// window is measured against the single `now` captured at the start, so all counts refer
        /// to the same instant.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult TopCount(ICBCRMQueryFactory factory)
        {
            // 当前时间
            DateTime now = DateTime.Now;
            // 昨天这个时间
            DateTime yesterday = now.AddDays(-1);
            //本月
            DateTime nowmonth = DateTime.Now;
            // Only the Year and Month of lastmonth are used. In January, AddMonths(-1) moves to
            // December of the previous year, so the last-month window runs from the first of that
            // December up to the first of January.
            var lastmonth = nowmonth.AddMonths(-1);

            // ToList runs the query once. Every count below then filters this in-memory list
            // rather than going back to the database.
            var calls = factory.Create<Calls>(true, new DataAuthAdapterMetaData(3020000L, "DATA_AUTH_FIELD", "")).Where(t => t.InRecycleBin == false).ToList();
            // This month covers AddTime from midnight on the first of the current month,
            // inclusive, up to `now`, exclusive. Last month ends exactly where this window starts,
            // so no record is counted in both.
            var monthcall = calls.Where(d => d.AddTime >= new DateTime(now.Year, now.Month, 1) && now > d.AddTime).Count();
            //本月电话量
            var lastmonthcall = calls.Where(d => d.AddTime >= new DateTime(lastmonth.Year, lastmonth.Month, 1) && d.AddTime < new DateTime(now.Year, now.Month, 1)).Count();
            //上月电话量
            var todaycall = calls.Where(d => now > d.AddTime && d.AddTime > now.Date).Count();
            //今日电话量
            var yesterdaycall = calls.Where(d => d.AddTime > yesterday.Date && d.AddTime < now.Date).Count();
            // The rate stays 0 when either count is zero. A zero yesterday would otherwise make
            // the division throw, and a zero today reports 0 rather than -100.
            var todayyescall = 0;
            if (todaycall != 0 && yesterdaycall != 0)
                todayyescall = (int)((((decimal)(todaycall - yesterdaycall)) / yesterdaycall) * 100);
            //今日电话量同比上日

            var complaints = factory.Create<Complaints>(true, new DataAuthAdapterMetaData(3050000L, "DATA_AUTH_FIELD", "")).Where(t => t.InRecycleBin == false).ToList();
            // Today is strictly after today's midnight and before `now`. Yesterday is strictly
            // between yesterday's midnight and today's midnight. Because both bounds are
            // exclusive, a record stamped exactly at midnight falls in neither window.
            var monthcom = complaints.Where(d => d.AddTime >= new DateTime(now.Year, now.Month, 1) && now > d.AddTime).Count();
            //本月投诉量
            var lastmonthcom = complaints.Where(d => d.AddTime >= new DateTime(lastmonth.Year, lastmonth.Month, 1) && d.AddTime < new DateTime(now.Year, now.Month, 1)).Count();
            //上月投诉量
            var todaycom = complaints.Where(d => now > d.AddTime && d.AddTime > now.Date).Count();
            //今日新增投诉
            var yesterdaycom = complaints.Where(d => now.Date > d.AddTime && d.AddTime > yesterday.Date).Count();
            // Rates below are (today - yesterday) / yesterday * 100. Today 8 and yesterday 6 gives
            // 33; today 3 and yesterday 7 gives -57. The decimal result is cut toward zero by the
            // int cast.
            var yesteodaytodalcom = 0;
            // Same zero guard as for calls: yesteodaytodalcom stays 0 unless both today's and
            // yesterday's complaint counts are non-zero.
            if (todaycom != 0 && yesterdaycom != 0)
                yesteodaytodalcom = (int)((((decimal)(todaycom - yesterdaycom)) / yesterdaycom) * 100);
            //今日投诉量同比上日

            var follow = factory.Create<FollowUp>(true, new DataAuthAdapterMetaData(3030000L, "DATA_AUTH_FIELD", "")).Where(t => t.InRecycleBin == false).ToList();
            // Follow-ups use the same windows and rate formula as calls and complaints, applied to
            // their own data-auth-filtered list.
            var monthfollow = follow.Where(d => d.AddTime >= new DateTime(now.Year, now.Month, 1) && now > d.AddTime).Count();
            //本月回访记录量
            var lastmonthfollow = follow.Where(d => d.AddTime >= new DateTime(lastmonth.Year, lastmonth.Month, 1) && d.AddTime < new DateTime(now.Year, now.Month, 1)).Count();
            //上月回访记录量
            var todayfollow = follow.Where(d => now > d.AddTime && d.AddTime > now.Date).Count();
            //今日回访记录量
            var yesterdayfolloeup = follow.Where(d => now.Date > d.AddTime && d.AddTime > yesterday.Date).Count();
            var yesteodaytodalfollow = 0;
            if (todayfollow != 0 && yesterdayfolloeup != 0)
                yesteodaytodalfollow = (int)((((decimal)(todayfollow - yesterdayfolloeup)) / yesterdayfolloeup) * 100);
            //今日回访量同比上日

            var cusservices = factory.Create<CusServices>(true, new DataAuthAdapterMetaData(3040000L, "DATA_AUTH_FIELD", "")).Where(t => t.InRecycleBin == false).ToList();
            // Customer services repeat the same windows over their own data-auth-filtered list.
            var monthservices = cusservices.Where(d => d.AddTime >= new DateTime(now.Year, now.Month, 1) && now > d.AddTime).Count();
            //本月服务量
            var lastmonthservices = cusservices.Where(d => d.AddTime >= new DateTime(lastmonth.Year, lastmonth.Month, 1) && d.AddTime < new DateTime(now.Year, now.Month, 1)).Count();
            //上月服务量
            var todayservices = cusservices.Where(d => now > d.AddTime && d.AddTime > now.Date).Count();
            //今日服务量
            var yesterdayservice = cusservices.Where(d => now.Date > d.AddTime && d.AddTime > yesterday.Date).Count();
            // Each rate is later concatenated with the RATE_SUFFIX text, so the response carries
            // it as a string while the counts stay numeric.
            var yesteodaytodalservice = 0;
            if (todayservices != 0 && yesterdayservice != 0)
                yesteodaytodalservice = (int)((((decimal)(todayservices - yesterdayservice)) / yesterdayservice) * 100);
            //今日服务量同比上日

            return ToJson(true, "", "cbcrm数智化管理系统开发与服务中心",
                new
                {
                    calls = new
                    {
                        callMonthCount = monthcall,
                        callLastMonthCount = lastmonthcall,
                        todayCallCount = todaycall,
                        yesterdayCallCount = yesterdaycall,
                        todayNowAdd = todayyescall + "RATE_SUFFIX"
                    },
                    complaints = new
                    {
                        comMonthCount = monthcom,
                        comLastMonthCount = lastmonthcom,
                        todayComCount = todaycom,
                        yesterdayComCount = yesterdaycom,
                        todayComAdd = yesteodaytodalcom + "RATE_SUFFIX"
                    },
                    follows = new
                    {
                        followMonthCount = monthfollow,
                        followLastMonthCount = lastmonthfollow,
                        todayfollowcount = todayfollow,
                        yesterdayfollowcount = yesterdayfolloeup,
                        todayfollowadd = yesteodaytodalfollow + "RATE_SUFFIX"
                    },
                    services = new
                    {
                        serviceMonthCount = monthservices,
                        serviceLastMonthCount = lastmonthservices,
                        todayservicecount = todayservices,
                        yesterdayservicecount = yesterdayservice,
                        todayserviceadd = yesteodaytodalservice + "RATE_SUFFIX"
                    }
                },
                null);
        }
    }
}
