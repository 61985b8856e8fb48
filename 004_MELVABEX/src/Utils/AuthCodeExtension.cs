namespace MELVABEX.Utils
{
    /// <summary>Resource ids of the HR statistics rights (HRController.ResultInjectors). HRHR* are the ids the
    /// same piece checks by number (6040203–6040206); the HREQ ones no file gives, chosen here next to them.</summary>
    public static class AuthCodeExtension
    {
        public const long HRHRDOC = 6040203L;
        public const long HRHRSTATIC = 6040204L;
        public const long HRHROFFER = 6040205L;
        public const long HRHRRECIP = 6040206L;
        public const long HREQSTATIC = 6040207L;
        public const long HREQOFFER = 6040208L;
        public const long HREQRECIP = 6040209L;
    }
}
