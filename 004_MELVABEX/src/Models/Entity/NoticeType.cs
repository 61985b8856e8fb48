namespace MELVABEX.Models.Entity
{
    /// <summary>An announcement's kind: for everyone or for a department (the values are chosen).</summary>
    public enum NoticeType
    {
        CommonNotice = 1,
        DepartmentNotice = 2
    }
}
