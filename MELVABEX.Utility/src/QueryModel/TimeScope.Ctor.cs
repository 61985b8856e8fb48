using System;

namespace MELVABEX.Utility.QueryModel
{
    public partial class TimeScope
    {
        /// <summary>
        /// Today, ThisWeek/Week (weeks start on Monday), LastWeek, Month and Year (case ignored)
        /// give the current range, ending at 23:59:59 of its last day; any other scope, such as
        /// Custom, keeps the given bounds.
        /// </summary>
        private TimeScope(string scopeStr, DateTime? start, DateTime? end)
        {
            type = scopeStr;
            var today = DateTime.Today;
            switch (scopeStr.ToLower())
            {
                case "today":
                    SetRange(new CalendarFormat(CalendarType.day, today, DayOfWeek.Monday));
                    break;
                case "thisweek":
                case "week":
                    SetRange(new CalendarFormat(CalendarType.week, today, DayOfWeek.Monday));
                    break;
                case "lastweek":
                    SetRange(new CalendarFormat(CalendarType.week, today.AddDays(-7), DayOfWeek.Monday));
                    break;
                case "month":
                    startTime = new DateTime(today.Year, today.Month, 1);
                    endTime = startTime.Value.AddMonths(1).AddSeconds(-1);
                    break;
                case "year":
                    startTime = new DateTime(today.Year, 1, 1);
                    endTime = startTime.Value.AddYears(1).AddSeconds(-1);
                    break;
                default:
                    startTime = start;
                    endTime = end;
                    break;
            }
        }

        private void SetRange(CalendarFormat range)
        {
            startTime = range.StartDate;
            endTime = range.EndDate;
        }
    }
}
