using System;
using System.Linq;
using Brivenex.QDF.IDAL;
using MELVABEX.Models.Entity;

namespace MELVABEX.Utils
{
    /// <summary>The sync versions of CBCRMSYNCVERSION, through a repository (KnowledgeController.CatalogTree).</summary>
    public static class SyncVersion
    {
        /// <summary>The current version: the highest logged, 0 before any change.</summary>
        public static long GetMELVABEXSyncVersion(this IRepository repository)
        {
            var last = repository.Queryable<CBCRMSYNCVERSION>().OrderByDescending(v => v.VERSION).FirstOrDefault();
            return last == null ? 0 : last.VERSION;
        }

        /// <summary>Logs a change of the record id of table under the next version (through the repository's Save).</summary>
        public static void UpdateVersion(this IRepository repository, string table, string id)
        {
            repository.Save(new CBCRMSYNCVERSION { VERSION = repository.GetMELVABEXSyncVersion() + 1, TABLENAME = table, ONDATA = id, AddTime = DateTime.Now });
        }
    }
}
