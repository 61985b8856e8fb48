namespace MELVABEX.Utils
{
    /// <summary>
    /// Resource ids the mobile calendar checks: the calendar module (its data authority, as
    /// Office/Calendar reads it) and adding to it (as Office/CalendarAdd checks it).
    /// </summary>
    public enum SysAuthorizeMetaEnum : long
    {
        RecordAction = 4030000,
        RecordActionCreate = 4030002
    }
}
