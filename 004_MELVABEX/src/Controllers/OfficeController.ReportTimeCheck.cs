/*
 * Serves report-related JSON endpoints for the office controller. They look up a customer's sales
 * opportunities, check whether a daily, weekly or monthly report is still within its configured
 * submission deadline, and find the caller's report covering yesterday. The deadline check loads
 * the report settings and takes a base date from the report's start date and type. It then shifts
 * that date by the configured day, hour and minute offsets for the current or next period and
 * compares it with the local clock. It returns null when the time passes and a message otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using Newtonsoft.Json;
using Brivenex.QDF.Core;

namespace MELVABEX.Controllers
{
    public partial class OfficeController : BaseController
    {
        /// <summary>
        /// Returns, as JSON, the sales opportunities whose Customer equals id and that are not in
        /// the recycle bin; the query is handed to ToJson with an empty callback.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult GetSalasByCustomer(ICBCRMQueryFactory factory, long id)
        {
            //实现级联
            IQueryable<SalesOpportunities> data = factory.Create<SalesOpportunities>()
                        .Where(m => m.Customer == id && m.InRecycleBin == false);
            return ToJson(true, "", "", data, result=> {  });
        }

        #region 验证时间

        /// <summary>
        /// 验证日志的提交时间是否超过配置的截止时间
        /// </summary>
        /// <param name="model">日志</param>
        /// <returns>时间合法时返回null，否则返回提示信息</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string validReportTime(DailyReport model)
        {
            // The empty dictionary is replaced by the out call below, and the loaded configs are
            // dropped, so this overload only yields the message.
            Dictionary<string, string> configs = new Dictionary<string, string>();
            return validReportTime(model, out configs);
        }



        /// <summary>
        /// 验证日志的提交时间是否超过配置的截止时间
        /// </summary>
        /// <param name="model">日志</param>
        /// <param name="configs">日志配置</param>
        /// <returns>时间合法时返回null，否则返回提示信息</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string validReportTime(DailyReport model, out Dictionary<string, string> configs)
        {
            SettingConfigs settingConfigs = new SettingConfigs();
            configs = getDailyReportConfig(MELVABEXAppContext.GetITranRepository());
            // A settings result with exactly one entry ends the check as valid, before the start
            // date is even looked at.
            if (configs.Count == 1)
            {
                return null;
            }
            DateTime startDate;
            // Without a start date no deadline can be computed, so a message is returned instead
            // of null.
            if (null == model.ReportStartDate)
            {
                return "生成日志的时间不能为空!";
            }
            else
            {
                startDate = model.ReportStartDate.Value;
            }
            // Local time is compared with end using a strict greater-than, so a submission exactly
            // at the deadline still passes.
            DateTime now = DateTime.Now;
            //0：本期截止，1：下期截止
            int flag = 0;
            //截止的小时
            int hour = 0;
            //截止的分钟
            int minute = 0;
            //截止的周几（从0开始）
            int week = 0;
            //截止的天数
            int day = 0;
            //截止时间
            DateTime end;
            // A missing type becomes 0, which maps to -1 and falls to the default message; types
            // 1, 2 and 3 select daily, weekly and monthly.
            long logtype = model.ReportTypeId ?? 0;
            switch ((int)(logtype - 1))
            {
                case 0://按天生成
                    end = startDate;
                    // If DailyUnit cannot be parsed, the deadline is the start date itself. With
                    // flag 1, hour 9 and minute 30, end is the start date plus one day, 9 hours
                    // and 30 minutes. Any other flag applies the Down settings on the same day.
                    if (settingConfigs.ParseInt("DailyUnit", configs, ref flag))
                    {
                        if (flag == 1)
                        {
                            end = end.AddDays(flag);
                            if (settingConfigs.ParseInt("DailyUpValue", configs, ref hour))
                            {
                                end = end.AddHours(hour);
                            }
                            if (settingConfigs.ParseInt("DailyUpTimeSet", configs, ref minute))
                            {
                                end = end.AddMinutes(minute);
                            }
                        }
                        else
                        {
                            if (settingConfigs.ParseInt("DailyDownValue", configs, ref hour))
                            {
                                end = end.AddHours(hour);
                            }
                            if (settingConfigs.ParseInt("DailyDownTimeSet", configs, ref minute))
                            {
                                end = end.AddMinutes(minute);
                            }
                        }
                    }
                    // The message shows the hour and minute padded to two digits, e.g. 09:30.
                    if (now > end)
                    {
                        return string.Format("生成日志时间不能晚于{0} {1}:{2}",
                            flag == 1 ? "次日" : "当日", hour.ToString("00"), minute.ToString("00"));
                    }
                    return null;
                case 1://按周生成
                    // The week's base is its seventh day, six days after the start date.
                    end = startDate.AddDays(6);
                    if (settingConfigs.ParseInt("WeeklyUnit", configs, ref flag))
                    {
                        if (flag == 1)
                        {
                            // The ParseInt result is not checked here, so week is used as it
                            // stands afterwards. With week 0, the next-week deadline lands eight
                            // days after the start date before the hour and minute are added.
                            settingConfigs.ParseInt("WeeklyUpDayToDate", configs, ref week);
                            end = end.AddDays(week + 2);
                            if (settingConfigs.ParseInt("WeeklyUpValue", configs, ref hour))
                            {
                                end = end.AddHours(hour);
                            }
                            if (settingConfigs.ParseInt("WeeklyUpTimeSet", configs, ref minute))
                            {
                                end = end.AddMinutes(minute);
                            }
                        }
                        else
                        {
                            settingConfigs.ParseInt("WeeklyDownDayToDate", configs, ref week);
                            // With week 5, the current-week deadline stays on the seventh day.
                            // With week 0, it moves back to one day after the start.
                            end = end.AddDays(week - 5);
                            if (settingConfigs.ParseInt("WeeklyDownValue", configs, ref hour))
                            {
                                end = end.AddHours(hour);
                            }
                            if (settingConfigs.ParseInt("WeeklyDownTimeSet", configs, ref minute))
                            {
                                end = end.AddMinutes(minute);
                            }
                        }
                    }
                    if (now > end)
                    {
                        // The weekday shown is week plus one, so a stored 0 is displayed as 1.
                        return string.Format("生成日志时间不能晚于{0}周{1} {2}",
                            flag == 1 ? "下周" : "本周", week + 1, hour.ToString("00") + ":" + minute.ToString("00"));
                    }
                    return null;
                case 2://按月生成
                    // AddMonths clamps to the last valid day. A start on the 1st of a 30-day month
                    // gives end on the 30th, and a start on the 31st followed by a 30-day month
                    // gives the 29th.
                    DateTime nextMonth = startDate.AddMonths(1);
                    end = nextMonth.AddDays(-1);
                    if (settingConfigs.ParseInt("MonthlyUnit", configs, ref flag))
                    {
                        if (flag == 1)
                        {
                            // With day 5 and a start on the 1st of a 30-day month, the next-month
                            // deadline is the 5th of the following month plus the hour and minute.
                            settingConfigs.ParseInt("MonthlyUpMonthlyToDate", configs, ref day);
                            end = end.AddDays(day);
                            if (settingConfigs.ParseInt("MonthlyUpValue", configs, ref hour))
                            {
                                end = end.AddHours(hour);
                            }
                            if (settingConfigs.ParseInt("MonthlyUpTimeSet", configs, ref minute))
                            {
                                end = end.AddMinutes(minute);
                            }
                        }
                        else
                        {
                            settingConfigs.ParseInt("MonthlyDownMonthlyToDate", configs, ref day);
                            // The current-month deadline counts day days back from the period's
                            // last day, e.g. day 3 moves the 30th to the 27th.
                            end = end.AddDays(-day);
                            if (settingConfigs.ParseInt("MonthlyDownValue", configs, ref hour))
                            {
                                end = end.AddHours(hour);
                            }
                            if (settingConfigs.ParseInt("MonthlyDownTimeSet", configs, ref minute))
                            {
                                end = end.AddMinutes(minute);
                            }
                        }
                    }
                    if (now > end)
                    {
                        // The message shows day as configured, not the computed calendar day.
                        return string.Format("生成日志时间不能晚于{0}{1}号 {2}",
                            flag == 1 ? "下月" : "本月", day, hour.ToString("00") + ":" + minute.ToString("00"));
                    }
                    return null;
                default:
                    // Any other type, including a missing one, is rejected with its value in the
                    // message.
                    return string.Format("日志类型{0}，不在数值范围内！", model.ReportTypeId);
            }

        }
        #endregion

        #region 前端检查格式
        /// <summary>
        /// 验证日志的提交时间
        /// </summary>
        /// <param name="factory">当前IOC容器</param>
        /// <param name="model">日志</param>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [IgnoreTypeValidate("DailyReport")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult DailyReportGetValidTime(ICBCRMQueryFactory factory, DailyReport model)
        {
            // The endpoint always reports success. The validation outcome travels in data, which
            // is null when the time is acceptable and holds the message otherwise.
            string result = validReportTime(model);
            return ToJson(true, "","",new { data = result });
        }
        #endregion


        #region 尝试补登日志
        /// <summary>
        /// 尝试补登前一天日志
        /// </summary>
        /// <param name="factory">当前服务容器</param>
        /// <param name="memberShip">当前操作者</param>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult DailyReportRetrect(ICBCRMQueryFactory factory, MemberShip memberShip)
        {
            DateTime date = DateTime.Now;
            // The lookup is relative to the current local time, so the result depends on when the
            // request arrives; a null report is passed to ToJson when none matches.
            DailyReport dailyReport = getYesterdayModel(factory, memberShip, date);
            return ToJson(true, "", "", dailyReport, result => { });
        }
        #endregion

        #region 获取昨日日志
        /// <summary>
        /// 获取前一天日志，作为昨日补录
        /// </summary>
        /// <param name="factory">当前IOC容器</param>
        /// <param name="memberShip">当前用户</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private DailyReport getYesterdayModel(ICBCRMQueryFactory factory, MemberShip memberShip,DateTime date)
        {
            var currId = memberShip.Current.Id;
            // dt is midnight at the start of the previous day, and a report matches when its
            // start-to-end range includes that moment.
            var dt = date.AddDays(-1).Date;
            IQueryable<DailyReport> reports = factory.Create<DailyReport>()
                                            .Where(m => m.AddBy.Id == currId && m.ReportStartDate <= dt && m.ReportEndDate >= dt);
            // All matching reports are loaded into memory and the one with the highest Id is
            // returned, or null if there are none.
            DailyReport report = reports.OrderByDescending(m => m.Id).ToList<DailyReport>().Take(1).FirstOrDefault();
            return report;
        }

        #endregion

    }
}
