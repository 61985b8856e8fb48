using System;
using System.Collections.Generic;
using System.Linq;
using Brivenex.QDF.IDAL;

namespace MELVABEX.Models.Entity
{
    /// <summary>
    /// Loads the site settings (SiteGolbal) once at start and keeps them for the whole program.
    /// </summary>
    public class Golbal
    {
        private readonly ITranRepository repository;

        public static SiteGolbal GConfig { get; private set; } = new SiteGolbal();

        public static List<string> BlackIpList { get; private set; } = new List<string>();

        public static string APPVersion { get { return GConfig.APPVersion; } }

        public Golbal(ITranRepository repository)
        {
            this.repository = repository;
        }

        /// <summary>
        /// Stores the site settings kept for the program and reads them back, so every later
        /// request sees what was saved.
        /// </summary>
        public void SetGlobals(List<Golbal> globals)
        {
            repository.SaveOrUpdate(GConfig);
            repository.SubmitChange();
            GetGlobals();
        }

        public void GetGlobals()

        {
            GConfig = repository.Queryable<SiteGolbal>().FirstOrDefault() ?? new SiteGolbal();
            BlackIpList = (GConfig.BlackIpList ?? "").Split(new[] { '\r', '\n', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(ip => ip.Trim()).ToList();
        }
    }
}
