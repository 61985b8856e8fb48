using System;

namespace MELVABEX.Utils
{
    public static class DateTimeHelper
    {
        /// <summary>所在月份（该月 1 日 0 点）</summary>
        public static DateTime GetMonth(DateTime date)
        {
            return new DateTime(date.Year, date.Month, 1);
        }
    }
}
