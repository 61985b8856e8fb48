namespace MELVABEX.Utility
{
    /// <summary>
    /// 图表时间间隔（x轴单位）
    /// </summary>
    public enum ChartTimeInterval
    {
        /// <summary>月</summary>
        m,
        /// <summary>日（每月的第几天）</summary>
        d,
        /// <summary>时</summary>
        h,
        /// <summary>年</summary>
        y,
        /// <summary>周</summary>
        w,
        /// <summary>季度</summary>
        q,
        /// <summary>星期几</summary>
        day,
        /// <summary>自定义</summary>
        c
    }
}
