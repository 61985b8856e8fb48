namespace MELVABEX.Models
{
    /// <summary>The fields of the installation form (Install/Create): the database to create or
    /// use, its ADO.NET provider, and the system administrator to create.</summary>
    public class Install
    {
        public string Server { get; set; }
        public string DbName { get; set; }
        public string DbUid { get; set; }
        public string DbPwd { get; set; }
        public string DbDir { get; set; }
        public string ProviderName { get; set; }
        public string Email { get; set; }
        public string SysUid { get; set; }
        public string SysPwd1 { get; set; }
        public string SysPwd2 { get; set; }
    }
}
