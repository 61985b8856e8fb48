using System;

namespace MELVABEX.Utils
{
    /// <summary>A task's state (the market dashboard counts the ones not completed; the value is chosen).</summary>
    public enum TaskStatus
    {
        Completed = 1
    }

    public static class DateTimeTrimExtensions
    {
        /// <summary>The date without its hours, minutes and seconds.</summary>
        public static DateTime TrimHMS(this DateTime time) { return time.Date; }

        public static DateTime? TrimHMS(this DateTime? time) { return time.HasValue ? time.Value.Date : (DateTime?)null; }
    }
}
