// The helpers ToolsController.BulkImports calls.
using System;
using System.Collections.Generic;
using System.IO;
using MELVABEX.Models.Entity;

namespace MELVABEX.Controllers
{
    /// <summary>A sort order of the notify list (no file names a field; nothing reads it).</summary>
    public class Ordering
    {
    }

    public partial class ToolsController
    {
        /// <summary>The customer the hospital repairs fall back on (no file gives it: unset).</summary>
        private static Customer customer;

        /// <summary>Makes a record from each object of the JSON file's array and commits it.</summary>
        private static void JsonToInsert<T>(string path, Func<IDictionary<string, object>, T> make, Action<T> commit)
        {
            var rows = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(System.IO.File.ReadAllText(path));
            foreach (var row in rows)
            {
                commit(make(row));
            }
        }
    }
}
