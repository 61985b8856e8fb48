using System.Globalization;

namespace e9CfQtWSpHKQRefoYV
{
    /// <summary>
    /// Stand-in for the program's hidden string table (its strings are kept hidden, never decoded):
    /// an entry is answered by its own id as text.
    /// </summary>
    public static class e8Q9fCe5Zu4VSjVMpx
    {
        public static string e3XFFWhjQ(int id)
        {
            return id.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>The same entry under the name `ProductController.ProductFormParsing.cs` calls it by.</summary>
        public static string Get(int id)
        {
            return e3XFFWhjQ(id);
        }

        /// <summary>A hidden flag entry: answered as set, so the checks it guards stay in force.</summary>
        public static bool eeV3HeCxO(int id)
        {
            return true;
        }
    }
}
