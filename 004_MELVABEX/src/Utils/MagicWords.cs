namespace MELVABEX.Utils
{
    /// <summary>
    /// The message texts the area and company lists answer with (SettingsController.CompanyLocations). Their text
    /// is in no file, so each entry answers with its own name.
    /// </summary>
    public static class MagicWords
    {
        public const string ReadSuccessfully = "ReadSuccessfully";
    }
}
