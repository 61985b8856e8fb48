namespace MELVABEX.Models.Entity.Partial
{
    /// <summary>Fields the data-authority filter reads a record's member from.</summary>
    public static class QueryModel
    {
        /// <summary>The member who sent (SMShistory.EmployeeId).</summary>
        public const string ROLE_MEMBER = "EmployeeId";
    }
}
