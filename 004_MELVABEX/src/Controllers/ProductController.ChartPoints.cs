/*
 * Turns the rows of a DataTable into an ordered list of chart points for one of five time views:
 * days, hours, weekdays, three months or twelve months. SetDateValues first picks the view from
 * state, then picks which pair of date strings bounds the range, then walks one slot at a time.
 * For each slot it scans every row, compares the row's csrq key with the slot's key and takes the
 * value from the given column. The cost is slots times rows. Nothing is kept between calls; all
 * working values are locals reused across branches.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models;
using System.Security.Principal;
using System.Data;
using MELVABEX.Utility;
using Common.Logging;
using Newtonsoft.Json;
using NHibernate.Linq;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.SS.Util;
using NPOI.SS.UserModel;
using NPOI.HSSF.Util;
using NHibernate;
using NHibernate.Transform;
using FluentValidation;
using FluentValidation.Results;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Data.OleDb;
namespace MELVABEX.Controllers
{
    /// <summary>
    /// 商品 栏目管理
    /// </summary>
    public partial class ProductController : BaseController
    {
        /// <summary>
        /// Builds one chart point per slot of the chosen period. state 0 gives days, 1 gives hours,
        /// 2 gives weekdays, 3 gives three months and 4 gives twelve months. Any other state
        /// returns an empty list. Each point is a ProductChartPoint holding a label, the value taken from dt, and
        /// a tag "Time/str/value" used for drill-down. When show is false, or IsNo is true, the
        /// range comes from bTime/eTime; otherwise it comes from starTime/endTime. All of these
        /// strings are parsed with Convert.ToDateTime, so they must parse under the current
        /// culture, and a value that does not parse throws.
        /// </summary>
        public List<Object> SetDateValues(List<string> Tagdate, List<Object> datasv, DataTable dt, int state, int column, string bTime, string eTime, string starTime, string endTime, bool show, bool IsNo)
        {
            // Points are appended in slot order starting at the range start, so the order of this
            // list is the order the chart shows.
            List<Object> Data = new List<Object>();
            // Middle segment of every drill-down tag: column 4 gives "5" and any other column
            // gives "4". For example, column 4 with a value of 13 yields a tag ending in "/5/13".
            string str = column.ToString() == "4" ? "5" : "4";
            // B holds the begin instant as ticks, E the end instant plus one day, and FH their
            // difference; only FH's absolute day count is used.
            TimeSpan B;
            TimeSpan E;
            TimeSpan FH;
            int j;//日期相减的结果，天数
            int i;
            decimal num;//dt中对应位置的值
            DateTime DT;
            string Time;
            string newTime;
            int dd;
            // Every case has three near-identical branches that differ only in which strings give
            // the range, so a change to one branch normally has to be repeated in the other two.
            switch (state)
            {
                case 0:
                    if (!show)
                    {
                        // Adding a day to the end makes the count inclusive: with an end nine days
                        // after the start, E is ten days past B and j becomes 10. Duration() keeps
                        // the count positive even when the end precedes the start.
                        // Convert.ToDateTime returns DateTime.MinValue for a null string rather
                        // than throwing.
                        B = new TimeSpan(Convert.ToDateTime(bTime).Ticks);
                        E = new TimeSpan(Convert.ToDateTime(eTime).AddDays(1).Ticks);
                        FH = B.Subtract(E);
                        j = FH.Duration().Days;
                        // The day view never shows fewer than 31 slots: the ten-day example above
                        // is raised to 31, while a range 45 days long keeps 45.
                        if (FH.Duration().Days < 31)
                        {
                            j = 31;
                        }

                        // Slots start at the begin date and step one day at a time, so they may
                        // run past the end date when the 31-slot minimum applies.
                        for (i = 0; i < j; i++)
                        {
                            num = 0;
                            DT = Convert.ToDateTime(bTime).AddDays(i);

                            // "D" is the long date pattern and "dd" the two-digit day, both under
                            // the current culture; Time feeds the tag and newTime the label.
                            Time = DT.ToString("D");
                            newTime = DT.ToString("dd");
                            for (int k = 0; k < dt.Rows.Count; k++)
                            {
                                // Rows with a null csrq are skipped, so they can never set a
                                // slot's value.
                                if (dt.Rows[k]["csrq"] != DBNull.Value)
                                {
                                    // Here csrq is read as a day of the month. A value
                                    // Convert.ToInt32 cannot convert throws. Because only the day
                                    // is compared, a range longer than a month puts the same value
                                    // on every date that shares that day number.
                                    dd = Convert.ToInt32(dt.Rows[k]["csrq"]);
                                    if (DT.Day == dd)
                                    {
                                        // The loop does not stop at a match, so when several rows
                                        // share a key the last one's value is kept. Only csrq is
                                        // checked for DBNull, and a DBNull in the value column
                                        // makes Convert.ToDecimal throw.
                                        num = Convert.ToDecimal(dt.Rows[k][column]);
                                    }
                                }
                            }
                            // The label is the two-digit day plus "日", for example "05日". The tag
                            // rounds the value to a whole number, so 12.6 appears in the tag as
                            // "13" while the point keeps 12.6.
                            Data.Add(new ProductChartPoint<string, decimal, string>(newTime + "日", num, Time + "/" + str + "/" + num.ToString("0")));

                        }
                    }
                    else
                    {
                        // With show true and IsNo true the range still comes from bTime/eTime, so
                        // this branch behaves exactly like the !show branch above.
                        if (IsNo)
                        {
                            B = new TimeSpan(Convert.ToDateTime(bTime).Ticks);
                            E = new TimeSpan(Convert.ToDateTime(eTime).AddDays(1).Ticks);
                            FH = B.Subtract(E);
                            j = FH.Duration().Days;
                            if (FH.Duration().Days < 31)
                            {
                                j = 31;
                            }
                            for (i = 0; i < j; i++)
                            {
                                num = Convert.ToDecimal("0");
                                DT = Convert.ToDateTime(bTime).AddDays(i);
                                Time = DT.ToString("D");
                                newTime = DT.ToString("dd");
                                for (int k = 0; k < dt.Rows.Count; k++)
                                {
                                    if (dt.Rows[k]["csrq"] != DBNull.Value)
                                    {
                                        dd = Convert.ToInt32(dt.Rows[k]["csrq"]);
                                        if (DT.Day == dd)
                                        {
                                            num = Convert.ToDecimal(dt.Rows[k][column]);
                                        }
                                    }
                                }
                                Data.Add(new ProductChartPoint<string, decimal, string>(newTime + "日", num, Time + "/" + str + "/" + num.ToString("0")));

                            }
                        }
                        else
                        {

                            // Only this branch uses starTime/endTime; both must parse, and the
                            // 31-slot minimum applies just as it does for bTime/eTime.
                            B = new TimeSpan(Convert.ToDateTime(starTime).Ticks);
                            E = new TimeSpan(Convert.ToDateTime(endTime).AddDays(1).Ticks);
                            FH = B.Subtract(E);
                            j = FH.Duration().Days;
                            if (FH.Duration().Days < 31)
                            {
                                j = 31;
                            }
                            for (i = 0; i < j; i++)
                            {
                                num = 0;
                                DT = Convert.ToDateTime(starTime).AddDays(i);

                                newTime = DT.ToString("dd");
                                Time = DT.ToString("D");
                                for (int k = 0; k < dt.Rows.Count; k++)
                                {
                                    if (dt.Rows[k]["csrq"] != DBNull.Value)
                                    {
                                        dd = Convert.ToInt32(dt.Rows[k]["csrq"]);
                                        if (DT.Day == dd)
                                        {
                                            num = Convert.ToDecimal(dt.Rows[k][column]);
                                        }
                                    }
                                }
                                Data.Add(new ProductChartPoint<string, decimal, string>(newTime + "日", num, Time + "/" + str + "/" + num.ToString("0")));

                            }
                        }
                    }
                    break;
                case 1:
                    if (!show)
                    {
                        B = new TimeSpan(Convert.ToDateTime(bTime).Ticks);
                        E = new TimeSpan(Convert.ToDateTime(eTime).AddDays(1).Ticks);
                        FH = B.Subtract(E);

                        j = FH.Duration().Days;
                        // The hour view always produces 24 slots, 0 to 23, whatever the length of
                        // the range.
                        for (i = 0; i < 24; i++)
                        {
                            num = 0;
                            // DT stays on the start date for every hour, so each tag carries the
                            // same long date followed by the hour, for example "<long date>7时".
                            DT = Convert.ToDateTime(bTime);
                            Time = DT.ToString("D") + i + "时";
                            newTime = i.ToString();
                            for (int k = 0; k < dt.Rows.Count; k++)
                            {
                                if (dt.Rows[k]["csrq"] != DBNull.Value)
                                {
                                    dd = Convert.ToInt32(dt.Rows[k]["csrq"]);
                                    // Matching converts csrq to an integer and back to text, so a
                                    // stored "07" becomes "7" and matches slot 7. A key above 23
                                    // matches no slot.
                                    if (newTime == dd.ToString())
                                    {
                                        num = Convert.ToDecimal(dt.Rows[k][column]);
                                    }
                                }
                            }
                            // Hour labels carry no leading zero, for example "7时".
                            Data.Add(new ProductChartPoint<string, decimal, string>(newTime + "时", num, Time + "/" + str + "/" + num.ToString("0")));
                        }
                    }
                    else
                    {
                        // Same hour logic with the range taken from bTime, used when show and IsNo
                        // are both true.
                        if (IsNo)
                        {
                            B = new TimeSpan(Convert.ToDateTime(bTime).Ticks);
                            E = new TimeSpan(Convert.ToDateTime(eTime).AddDays(1).Ticks);
                            FH = B.Subtract(E);

                            j = FH.Duration().Days;
                            for (i = 0; i < 24; i++)
                            {
                                num = Convert.ToDecimal("0");
                                DT = Convert.ToDateTime(bTime);
                                Time = DT.ToString("D") + i + "时";
                                newTime = i.ToString();
                                for (int k = 0; k < dt.Rows.Count; k++)
                                {
                                    if (dt.Rows[k]["csrq"] != DBNull.Value)
                                    {
                                        dd = Convert.ToInt32(dt.Rows[k]["csrq"]);
                                        if (newTime == dd.ToString())
                                        {
                                            num = Convert.ToDecimal(dt.Rows[k][column]);
                                        }
                                    }
                                }
                                Data.Add(new ProductChartPoint<string, decimal, string>(newTime + "时", num, Time + "/" + str + "/" + num.ToString("0")));
                            }
                        }
                        else
                        {
                            // Same hour logic, but the date in the tags comes from starTime.
                            B = new TimeSpan(Convert.ToDateTime(starTime).Ticks);
                            E = new TimeSpan(Convert.ToDateTime(endTime).AddDays(1).Ticks);
                            FH = B.Subtract(E);

                            j = FH.Duration().Days;
                            for (i = 0; i < 24; i++)
                            {
                                num = Convert.ToDecimal("0");
                                DT = Convert.ToDateTime(starTime);
                                Time = DT.ToString("D") + i + "时";
                                newTime = i.ToString();
                                for (int k = 0; k < dt.Rows.Count; k++)
                                {
                                    if (dt.Rows[k]["csrq"] != DBNull.Value)
                                    {
                                        dd = Convert.ToInt32(dt.Rows[k]["csrq"]);
                                        if (newTime == dd.ToString())
                                        {
                                            num = Convert.ToDecimal(dt.Rows[k][column]);
                                        }
                                    }
                                }
                                Data.Add(new ProductChartPoint<string, decimal, string>(newTime + "时", num, Time + "/" + str + "/" + num.ToString("0")));
                            }
                        }
                    }
                    break;
                case 3:
                    if (!show)
                    {
                        B = new TimeSpan(Convert.ToDateTime(bTime).Ticks);
                        E = new TimeSpan(Convert.ToDateTime(eTime).AddDays(1).Ticks);
                        FH = B.Subtract(E);

                        j = FH.Duration().Days;
                        // The three-month view steps with AddMonths from the start. A start in
                        // month 11 gives the keys "11", "12" and "01", wrapping into the next
                        // year.
                        for (i = 0; i < 3; i++)
                        {
                            num = Convert.ToDecimal("0");
                            DT = Convert.ToDateTime(bTime).AddMonths(i);
                            // "MMMM" is the full month name under the current culture and is used
                            // in the tag; "MM" is the two-digit month used as the key and label.
                            Time = DT.ToString("MMMM");
                            newTime = DT.ToString("MM");
                            for (int k = 0; k < dt.Rows.Count; k++)
                            {
                                if (dt.Rows[k]["csrq"] != DBNull.Value)
                                {
                                    // Unlike the other views, this one compares the raw text of
                                    // csrq with no integer conversion, so csrq must already read
                                    // as two digits. A stored integer 3 becomes "3" and does not
                                    // match "03".
                                    string newdd = dt.Rows[k]["csrq"].ToString();
                                    if (newTime == newdd)
                                    {
                                        num = Convert.ToDecimal(dt.Rows[k][column]);
                                    }
                                }
                            }
                            // Labels keep the leading zero, for example "03月".
                            Data.Add(new ProductChartPoint<string, decimal, string>(newTime + "月", num, Time + "/" + str + "/" + num.ToString("0")));
                        }
                    }
                    else
                    {
                        if (IsNo)
                        {
                            B = new TimeSpan(Convert.ToDateTime(bTime).Ticks);
                            E = new TimeSpan(Convert.ToDateTime(eTime).AddDays(1).Ticks);
                            FH = B.Subtract(E);

                            j = FH.Duration().Days;
                            for (i = 0; i < 3; i++)
                            {
                                num = Convert.ToDecimal("0");
                                // Same three-month logic with bTime as the start, used when show
                                // and IsNo are both true.
                                DT = Convert.ToDateTime(bTime).AddMonths(i);
                                Time = DT.ToString("MMMM");
                                newTime = DT.ToString("MM");

                                for (int k = 0; k < dt.Rows.Count; k++)
                                {
                                    if (dt.Rows[k]["csrq"] != DBNull.Value)
                                    {
                                        string newdd = dt.Rows[k]["csrq"].ToString();
                                        if (newTime == newdd)
                                        {
                                            num = Convert.ToDecimal(dt.Rows[k][column]);
                                        }
                                    }
                                }
                                Data.Add(new ProductChartPoint<string, decimal, string>(newTime + "月", num, Time + "/" + str + "/" + num.ToString("0")));

                            }
                        }
                        else
                        {
                            // Same three-month logic, starting from starTime.
                            B = new TimeSpan(Convert.ToDateTime(starTime).Ticks);
                            E = new TimeSpan(Convert.ToDateTime(endTime).AddDays(1).Ticks);
                            FH = B.Subtract(E);

                            j = FH.Duration().Days;
                            for (i = 0; i < 3; i++)
                            {
                                num = Convert.ToDecimal("0");
                                DT = Convert.ToDateTime(starTime).AddMonths(i);
                                Time = DT.ToString("MMMM");
                                newTime = DT.ToString("MM");

                                for (int k = 0; k < dt.Rows.Count; k++)
                                {
                                    if (dt.Rows[k]["csrq"] != DBNull.Value)
                                    {
                                        string newdd = dt.Rows[k]["csrq"].ToString();
                                        if (newTime == newdd)
                                        {
                                            num = Convert.ToDecimal(dt.Rows[k][column]);
                                        }
                                    }
                                }
                                Data.Add(new ProductChartPoint<string, decimal, string>(newTime + "月", num, Time + "/" + str + "/" + num.ToString("0")));

                            }
                        }
                    }
                    break;
                case 4:
                    if (!show)
                    {
                        B = new TimeSpan(Convert.ToDateTime(bTime).Ticks);
                        E = new TimeSpan(Convert.ToDateTime(eTime).AddDays(1).Ticks);
                        FH = B.Subtract(E);
                        j = FH.Duration().Days;
                        // kk counts slots from 1 to 12 and becomes both the match key and the
                        // label number.
                        int kk = 0;
                        for (i = 0; i < 12; i++)
                        {
                            kk++;
                            num = Convert.ToDecimal("0");
                            DT = Convert.ToDateTime(bTime).AddMonths(i);
                            Time = DT.ToString("MMMM");
                            // The key is the slot position, not DT's calendar month. With a start
                            // in month 4, slot 1 carries that month's name in its tag but matches
                            // rows whose csrq is 1.
                            newTime = kk.ToString();

                            for (int k = 0; k < dt.Rows.Count; k++)
                            {
                                if (dt.Rows[k]["csrq"] != DBNull.Value)
                                {
                                    dd = Convert.ToInt32(dt.Rows[k]["csrq"]);
                                    // Integer conversion lets both "01" and 1 match slot 1; keys
                                    // outside 1 to 12 match nothing.
                                    if (newTime == dd.ToString())
                                    {
                                        num = Convert.ToDecimal(dt.Rows[k][column]);
                                    }
                                }
                            }
                            // Labels run "1月" to "12月" in slot order.
                            Data.Add(new ProductChartPoint<string, decimal, string>(newTime + "月", num, Time + "/" + str + "/" + num.ToString("0")));
                        }
                    }
                    else
                    {
                        if (IsNo)
                        {
                            // kkk plays the role of kk in this branch and is declared locally, so
                            // it restarts at zero on every call.
                            int kkk = 0;
                            B = new TimeSpan(Convert.ToDateTime(bTime).Ticks);
                            E = new TimeSpan(Convert.ToDateTime(eTime).AddDays(1).Ticks);
                            FH = B.Subtract(E);
                            j = FH.Duration().Days;
                            for (i = 0; i < 12; i++)
                            {
                                num = Convert.ToDecimal("0");
                                DT = Convert.ToDateTime(bTime).AddMonths(i);
                                Time = DT.ToString("MMMM");
                                // The counter is advanced before it is read, so the first slot is
                                // 1, matching the !show branch.
                                kkk++;
                                newTime = kkk.ToString();

                                for (int k = 0; k < dt.Rows.Count; k++)
                                {
                                    if (dt.Rows[k]["csrq"] != DBNull.Value)
                                    {
                                        dd = Convert.ToInt32(dt.Rows[k]["csrq"]);
                                        if (newTime == dd.ToString())
                                        {
                                            num = Convert.ToDecimal(dt.Rows[k][column]);
                                        }
                                    }
                                }
                                Data.Add(new ProductChartPoint<string, decimal, string>(newTime + "月", num, Time + "/" + str + "/" + num.ToString("0")));
                            }

                        }
                        else
                        {
                            // Same twelve-slot counter, with month names in the tags taken from
                            // starTime onward.
                            int kkk = 0;
                            B = new TimeSpan(Convert.ToDateTime(starTime).Ticks);
                            E = new TimeSpan(Convert.ToDateTime(endTime).AddDays(1).Ticks);
                            FH = B.Subtract(E);
                            j = FH.Duration().Days;
                            for (i = 0; i < 12; i++)
                            {
                                kkk++;
                                num = Convert.ToDecimal("0");
                                DT = Convert.ToDateTime(starTime).AddMonths(i);
                                Time = DT.ToString("MMMM");
                                newTime = kkk.ToString();

                                for (int k = 0; k < dt.Rows.Count; k++)
                                {
                                    if (dt.Rows[k]["csrq"] != DBNull.Value)
                                    {
                                        dd = Convert.ToInt32(dt.Rows[k]["csrq"]);
                                        if (newTime == dd.ToString())
                                        {
                                            num = Convert.ToDecimal(dt.Rows[k][column]);
                                        }
                                    }
                                }
                                Data.Add(new ProductChartPoint<string, decimal, string>(newTime + "月", num, Time + "/" + str + "/" + num.ToString("0")));
                            }
                        }
                    }
                    break;
                case 2:
                    if (!show)
                    {
                        B = new TimeSpan(Convert.ToDateTime(bTime).Ticks);
                        E = new TimeSpan(Convert.ToDateTime(eTime).AddDays(1).Ticks);
                        FH = B.Subtract(E);
                        // The weekday view has no 31-slot minimum, so the slot count is the
                        // inclusive day count. A range whose start and end fall on the same day
                        // yields one slot.
                        j = FH.Duration().Days;
                        for (i = 0; i < j; i++)
                        {
                            num = Convert.ToDecimal("0");
                            DT = Convert.ToDateTime(bTime).AddDays(i);
                            Time = DT.ToString("D");
                            // WeekDay's text for the slot date is the match key and also the
                            // label.
                            newTime = WeekDay(DT);
                            var new_dd = "";
                            for (int k = 0; k < dt.Rows.Count; k++)
                            {
                                if (dt.Rows[k]["csrq"] != DBNull.Value)
                                {
                                    // Here csrq is converted as a date rather than a number, so it
                                    // must hold something Convert.ToDateTime accepts. Because only
                                    // the weekday text is compared, a range of two weeks shows the
                                    // same value on both days that share a weekday.
                                    new_dd = WeekDay(Convert.ToDateTime(dt.Rows[k]["csrq"]));
                                    if (newTime == new_dd)
                                    {
                                        num = Convert.ToDecimal(dt.Rows[k][column]);
                                    }
                                }
                            }
                            // The label is WeekDay's text with no suffix.
                            Data.Add(new ProductChartPoint<string, decimal, string>(newTime, num, Time + "/" + str + "/" + num.ToString("0")));

                        }
                    }
                    else
                    {
                        if (IsNo)
                        {
                            B = new TimeSpan(Convert.ToDateTime(bTime).Ticks);
                            E = new TimeSpan(Convert.ToDateTime(eTime).AddDays(1).Ticks);
                            FH = B.Subtract(E);
                            j = FH.Duration().Days;
                            // wk serves as the day offset in this branch, and the same inclusive
                            // count with no minimum applies.
                            for (int wk = 0; wk < j; wk++)
                            {
                                num = Convert.ToDecimal("0");
                                DT = Convert.ToDateTime(bTime).AddDays(wk);
                                Time = DT.ToString("D");
                                newTime = WeekDay(DT);
                                var new_dd = "";
                                for (int k = 0; k < dt.Rows.Count; k++)
                                {
                                    if (dt.Rows[k]["csrq"] != DBNull.Value)
                                    {
                                        new_dd = WeekDay(Convert.ToDateTime(dt.Rows[k]["csrq"]));
                                        if (newTime == new_dd)
                                        {
                                            num = Convert.ToDecimal(dt.Rows[k][column]);
                                        }
                                    }
                                }
                                Data.Add(new ProductChartPoint<string, decimal, string>(newTime, num, Time + "/" + str + "/" + num.ToString("0")));
                            }
                        }
                        else
                        {
                            // Same weekday logic, with starTime/endTime bounding the range.
                            B = new TimeSpan(Convert.ToDateTime(starTime).Ticks);
                            E = new TimeSpan(Convert.ToDateTime(endTime).AddDays(1).Ticks);
                            FH = B.Subtract(E);
                            j = FH.Duration().Days;
                            for (int wk = 0; wk < j; wk++)
                            {
                                num = Convert.ToDecimal("0");
                                DT = Convert.ToDateTime(starTime).AddDays(wk);
                                Time = DT.ToString("D");
                                newTime = WeekDay(DT);
                                var new_dd = "";
                                for (int k = 0; k < dt.Rows.Count; k++)
                                {
                                    if (dt.Rows[k]["csrq"] != DBNull.Value)
                                    {
                                        new_dd = WeekDay(Convert.ToDateTime(dt.Rows[k]["csrq"]));
                                        if (newTime == new_dd)
                                        {
                                            num = Convert.ToDecimal(dt.Rows[k][column]);
                                        }
                                    }
                                }
                                // Only this branch appends "日" to the weekday label, so its labels
                                // differ from those of the other two weekday branches.
                                Data.Add(new ProductChartPoint<string, decimal, string>(newTime + "日", num, Time + "/" + str + "/" + num.ToString("0")));
                            }
                        }
                    }
                    break;
            }
            // Any state outside 0 to 4 matches no case and reaches this return with the list still
            // empty.
            return Data;
        }
    }
}
