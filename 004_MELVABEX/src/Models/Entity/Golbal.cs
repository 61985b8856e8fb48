using System;
using System.Collections.Generic;
using System.Linq;
using Brivenex.QDF.IDAL;

namespace MELVABEX.Models.Entity
{
    /// <summary>
    /// The stored site settings (SiteGolbal's fields); loads them once at start and keeps them for the whole program.
    /// </summary>
    public class Golbal : SiteGolbal
    {
        private readonly ITranRepository repository;

        /// <summary>The settings every request reads (a field, so the serializer of a stored row does not walk into it).</summary>
        public static SiteGolbal GConfig = new Golbal();

        public static List<string> BlackIpList { get; private set; } = new List<string>();

        public static string APPVersion { get { return GConfig.APPVersion; } }

        public Golbal() { }

        public Golbal(ITranRepository repository)
        {
            this.repository = repository;
        }

        /// <summary>
        /// Stores the site settings kept for the program and reads them back, so every later
        /// request sees what was saved.
        /// </summary>
        public virtual void SetGlobals(List<Golbal> globals)
        {
            var store = repository ?? GetRepository();
            foreach (var global in globals)
                store.SaveOrUpdate(global);
            (store as ITranRepository)?.SubmitChange();
            Load(store);
        }

        public virtual void GetGlobals()
        {
            Load(repository);
        }

        private static void Load(IRepository store)
        {
            GConfig = store.Queryable<Golbal>().FirstOrDefault() ?? new Golbal();
            BlackIpList = (GConfig.BlackIpList ?? "").Split(new[] { '\r', '\n', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(ip => ip.Trim()).ToList();
        }
    }
}
