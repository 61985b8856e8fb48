namespace MELVABEX.Models.Entity
{
    /// <summary>A review of a user (HRController.ReportCharts): the user, the reviewer and the result, an entry of the dictionary coded 180.</summary>
    public class UserCheck : Basic<long>
    {
        public virtual long UserId { get; set; }
        public virtual long CreateUserId { get; set; }
        public virtual long? CheckResult { get; set; }
    }
}
