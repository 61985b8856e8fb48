namespace MELVABEX.Utils
{
    /// <summary>Names of the fields the mobile API adds to a customer's JSON.</summary>
    public static class MobileConstant
    {
        public const string PROP_CANVIEWOWNER = "CanViewOwner";
        public const string PROP_HASVIEWEDIT = "HasViewEdit";
        public const string PROP_NOVISIT = "NoVisit";
    }
}
