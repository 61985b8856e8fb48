namespace MELVABEX.Utils
{
    /// <summary>
    /// Keys of the office dictionaries the code looks up in its dictionary-id maps (OfficeController.goodsDids):
    /// the code names them, no script holds them, so each key is its own name.
    /// </summary>
    public static class DictUtil
    {
        public const string goodsPurchaseStatus = "goodsPurchaseStatus";
    }
}
