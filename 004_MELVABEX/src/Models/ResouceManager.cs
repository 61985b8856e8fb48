namespace MELVABEX.Models
{
    /// <summary>
    /// Stand-in for the program's hidden resource strings (kept hidden, never decoded): each entry is
    /// answered by its own name.
    /// </summary>
    public static class ResouceManager
    {
        public static string R34e4 { get { return "R34e4"; } }
        public static string Rede0 { get { return "Rede0"; } }
        public static string R4270 { get { return "R4270"; } }
        public static string R3b40 { get { return "R3b40"; } }
    }
}
