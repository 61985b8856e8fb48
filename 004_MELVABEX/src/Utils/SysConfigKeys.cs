namespace MELVABEX.Utils
{
    /// <summary>Property names of the archive output (HRController.ArchivePropParser's ArchivePropParser). No file gives
    /// their values: the user and archive keys are the names HRController.EmployeeFieldParser's parser writes for the same
    /// fields, the others follow its "x_id"/"x_name" pattern; the three labour contract kinds are the
    /// statutory ones (fixed term, open-ended, for the completion of a task), coded 1–3. Chosen here.</summary>
    public static class SysConfigKeys
    {
        public const string ARRA_USER = "user";
        public const string ARRA_CTIPHONE = "userName";
        public const string ARRA_CTIPHONEEXT = "user_name";
        public const string ARRA_USERID = "user_id";
        public const string ARRA_HIRE_CONTRACT = "hire_contract";
        public const string ARRA_HIRE_CONTRACT_TEXT = "hire_contract_name";
        public const string ARRA_HIRE_CONTRACT_CODE1 = "1";
        public const string ARRA_HIRE_CONTRACT_CODE2 = "2";
        public const string ARRA_HIRE_CONTRACT_CODE3 = "3";
        public const string ARRA_HIRE_CONTRACT_TEXT1 = "固定期限";
        public const string ARRA_HIRE_CONTRACT_TEXT2 = "无固定期限";
        public const string ARRA_HIRE_CONTRACT_TEXT3 = "以完成一定工作任务为期限";
        public const string ARRA_EMPLOYEE_LIST = "archive_id";
        public const string ARRA_EMPLOYEE_NAME = "archive_name";
        public const string ARRA_DEPTID = "dept_id";
        public const string ARRA_DEPTNAME = "dept_name";
        public const string ARRA_POSTID = "post_id";
        public const string ARRA_POSTNAME = "post_name";
        public const string ARRA_GROUPID = "group_id";
        public const string ARRA_GROUPNAME = "group_name";
        public const string ARRA_SUBGROUPID = "subgroup_id";
        public const string ARRA_SUBGROUPNAME = "subgroup_name";
    }
}
