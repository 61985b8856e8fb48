using System;
using System.Collections.Generic;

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

    public static class BitUtility
    {
        /// <summary>The positions, below count, of the bits set in value.</summary>
        public static IEnumerable<long> Enumerate(ulong value, int count)
        {
            for (int i = 0; i < count && i < 64; i++)
                if ((value & (1UL << i)) != 0) yield return i;
        }
    }
}
