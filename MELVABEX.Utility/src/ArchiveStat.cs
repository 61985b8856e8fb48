/*
 * Holds one row of archive statistics; every value, the total included, is a string that callers
 * must parse before arithmetic.
 */
using System;

namespace MELVABEX.Utility
{
    /// <summary>
    /// 归档统计
    /// </summary>
    public class ArchiveStat
    {
        /// <summary>
        /// 总量
        /// </summary>
        public String Total { get; set; }

        public String AddTime { get; set; }

        public String MySignPersion { get; set; }

        public String Sort { get; set; }

    }
}
