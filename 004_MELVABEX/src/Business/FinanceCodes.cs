namespace MELVABEX.Utils
{
    /// <summary>
    /// Resource ids the finance pieces check by name (MemberShip.HasAuthorize, the data-authority
    /// filter): the code names them, no script holds them, so the numbers are chosen here in the
    /// finance range.
    /// </summary>
    public enum DataAuthority : long
    {
        /// <summary>Keeping bills (invoices and vouchers).</summary>
        User = 7053001,
        /// <summary>Reviewing payables.</summary>
        Finaudit = 7054001,
        /// <summary>Reviewing receivables.</summary>
        Finauditref = 7054002
    }

    /// <summary>Dictionaries the finance pieces read by name (DictionaryData.DictionaryId); ids chosen here, as above.</summary>
    public static partial class DictionaryClass
    {
        public const long BillType = 100130;
        public const long ProjectCatalog = 100131;
        public const long BillProduct = 100132;
    }
}
