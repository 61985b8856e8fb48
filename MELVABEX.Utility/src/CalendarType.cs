namespace MELVABEX.Utility
{
    /// <summary>
    /// 日历视图类型
    /// </summary>
    public enum CalendarType
    {
        day,
        week,
        workweek,
        month
    }
}
