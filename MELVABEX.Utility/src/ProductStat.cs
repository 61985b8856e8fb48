/*
 * Holds one row of product statistics with every value, the total included, stored as a string;
 * callers parse them before any numeric or date comparison.
 */
using System;

namespace MELVABEX.Utility
{
    /// <summary>
    /// 产品统计
    /// </summary>
    public class ProductStat
    {
        /// <summary>
        /// 总量
        /// </summary>
        public String Total { get; set; }

        public String Numder { get; set; }

        public String Product { get; set; }

        public String NumSort { get; set; }

        public String MoneySort { get; set; }

        public String BeinTime { get; set; }

        public String EedTime { get; set; }
    }
}
