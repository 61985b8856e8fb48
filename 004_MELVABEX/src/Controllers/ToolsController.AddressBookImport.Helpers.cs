using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    /// <summary>The helpers the contact imports of ToolsController.AddressBookImport call.</summary>
    public partial class ToolsController
    {
        /// <summary>The records of T meeting the condition.</summary>
        private List<T> Query<T>(Expression<Func<T, bool>> predicate)
        {
            return EntityFactory.Create<T>().Where(predicate).ToList();
        }

        /// <summary>The Tools pieces' sheet checks.</summary>
        private static class Utility
        {
            /// <summary>Each of the template's columns the header lacks goes to fail (by its name).</summary>
            public static void ExcelValidate(Action<string> fail, object[] header, IEnumerable<string> template)
            {
                var headings = new HashSet<string>(header.Select(h => Convert.ToString(h).Trim()));
                foreach (var column in template.Where(c => !headings.Contains(c)))
                {
                    fail(column);
                }
            }

            /// <summary>The file's code: the MD5 of its content, which tells a file already on record.</summary>
            public static string Code(System.IO.FileInfo file)
            {
                using (var md5 = System.Security.Cryptography.MD5.Create())
                using (var stream = file.OpenRead())
                {
                    return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "");
                }
            }

            /// <summary>The size in the largest unit of which it is at least one (B, KB, MB, GB).</summary>
            public static string GenterateFileSize(long length)
            {
                var units = new[] { "B", "KB", "MB", "GB" };
                double size = length;
                var unit = 0;
                for (; size >= 1024 && unit < units.Length - 1; unit++) size /= 1024;
                return Math.Round(size, 2) + units[unit];
            }

            /// <summary>The site path of a file under the web root.</summary>
            public static string GenterateDownloadUrl(string fullName)
            {
                var root = System.Web.HttpRuntime.AppDomainAppPath.TrimEnd('/', '\\');
                return fullName.Substring(root.Length).Replace('\\', '/');
            }
        }
    }
}
