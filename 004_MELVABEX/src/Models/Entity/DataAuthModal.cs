namespace MELVABEX.Models.Entity
{
    /// <summary>
    /// Data authority of a role on a resource: own records only, the listed users' records, the
    /// records of the users in the same groups, or no limit.
    /// </summary>
    public enum DataAuthModal
    {
        MeAuth = 0,
        CustomAth = 1,
        Group = 2,
        NoLimitAuth = 3
    }
}
