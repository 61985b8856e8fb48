/*
 * Computes the inclusive date range that a day, week or month calendar view covers for a given
 * day. The constructor alone sets StartDate and EndDate, aligning weeks to the chosen first
 * weekday and ending each range at 23:59:59.
 */
using System;

namespace MELVABEX.Utility
{

    public class CalendarFormat
    {

        System.DateTime startDate;

        public System.DateTime StartDate
        {
            get { return startDate; }
            private set { startDate = value; }
        }

        System.DateTime endDate;

        public System.DateTime EndDate
        {
            get { return endDate; }
            private set { endDate = value; }
        }

        public CalendarFormat (CalendarType viewType, System.DateTime showday, System.DayOfWeek weekStartDay)
        {
            int c, d;
            System.DateTime h;
            switch (viewType) {
                case CalendarType.day:
                    StartDate = showday.Date;
                    EndDate = showday.Date.AddHours (23d).AddMinutes (59d).AddSeconds (59d);
                    break;

                case CalendarType.week:
                    c = (int)weekStartDay;
                    // The offset is kept at zero or below so the start never falls after showday:
                    // Saturday start with a Wednesday showday gives 6-3=3, which becomes -4, the
                    // previous Saturday.
                    d = c - (int)showday.DayOfWeek;
                    if (d > 0)
                        d -= 7;
                    StartDate = showday.AddDays (d).Date;
                    EndDate = StartDate.AddDays (6d).AddHours (23d).AddMinutes (59d).AddSeconds (59d);
                    break;

                case CalendarType.workweek:
                    break;

                case CalendarType.month:
                    h = new System.DateTime (showday.Year, showday.Month, 1);
                    c = (int)weekStartDay;
                    d = c - (int)h.DayOfWeek;
                    if (d > 0)
                        d -= 7;
                    StartDate = h.AddDays (d).Date;
                    // Adding 34 days gives a five-week grid of 35 days.
                    EndDate = StartDate.AddDays (34d);
                    // If the grid's last day is still in the month and the next day is too, a
                    // sixth week is added so the whole month fits.
                    if (EndDate.Year == showday.Year && EndDate.Month == showday.Month) {
                        System.DateTime ds = EndDate.AddDays (1d);
                        if (ds.Month == EndDate.Month)
                            EndDate = EndDate.AddDays (7d);
                    }
                    EndDate = EndDate.AddHours (23d).AddMinutes (59d).AddSeconds (59d);
                    break;
            }
        }
    }
}
