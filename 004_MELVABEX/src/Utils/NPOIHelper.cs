using System.Collections.Generic;
using System.IO;
using System.Linq;
using MELVABEX.Utility;

namespace MELVABEX.Utils
{
    /// <summary>
    /// Reads an uploaded Excel file (the first sheet; its first non-blank row names the properties)
    /// into records of T through part 001's Excel reader.
    /// </summary>
    public static class NPOIHelper
    {
        /// <summary>The rows read from the file.</summary>
        public class Table<T>
        {
            public List<T> List { get; set; }
        }

        /// <summary>The file's rows as records of T; null when the file can't be read.</summary>
        public static Table<T> Import<T>(Stream stream, string contentType) where T : new()
        {
            var path = Path.GetTempFileName();
            try
            {
                using (var file = File.Create(path))
                {
                    stream.CopyTo(file);
                }
                var names = typeof(T).GetProperties().Select(p => p.Name).Distinct().ToDictionary(n => n, n => n);
                var excel = new Excel();
                // The reader sets a member only where a handler asks for its default conversion.
                excel.OnSetMember += (sender, args) => args.UseDefault = true;
                return new Table<T> { List = excel.Read<T>(path, names).ToList() };
            }
            catch (System.Exception)
            {
                return null;
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
