namespace MELVABEX.Models.Entity
{
    /// <summary>
    /// The role types a role's RoleType is written by (SettingsController.PositionTypes's role save). No file
    /// names a member, so a value writes as null, as that handler says of a value without a member.
    /// </summary>
    public enum GxRoleType
    {
    }
}
