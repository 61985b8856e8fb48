using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    /// <summary>The helpers the contact imports of ToolsController.10 call.</summary>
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
        }
    }
}
