namespace MELVABEX.Utility
{
    public partial class SmsEnt
    {
        // The ctor calls this last; its body is not known, so it is declared without one and the
        // call compiles to nothing.
        static partial void XmsaOaWenSy25a2N31v(SmsEnt sms);
    }
}
