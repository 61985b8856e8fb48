namespace MELVABEX.Models.Entity
{
    /// <summary>Whether a contract line's amount counts in the statistics: only audit-passed lines are summed.</summary>
    public enum MoneyStatisticsType
    {
        AuditPassed = 1
    }
}
