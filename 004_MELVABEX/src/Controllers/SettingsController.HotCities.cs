/*
 * Builds the area-tree JSON for the settings screens, with a per-area count taken from the AreaId
 * and CTotal rows returned by getAreaCTotals. GetHotCity starts from rank-3 areas, fills counts
 * two levels down, and adds a letter index and a hot-city list. GetArea builds a three-level tree
 * under a parent id by matching ParentId.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using Ionic.Zip;
using Newtonsoft.Json;
using NHibernate.SqlCommand;
using Spring.Data.NHibernate;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    public partial class SettingsController : BaseController
    {
        public ActionResult GetHotCity()
        {
            var alllist = QueryFactory.Query<Area>().Where(m => m.Rank == 3).ToList();
            List<dynamic> areaCountList = getAreaCTotals(QueryFactory).Cast<dynamic>().ToList();
            var areaCTotals = new Dictionary<long, int>();
            // Add throws on a repeated AreaId, so the count rows must hold at most one row per
            // area.
            areaCountList.ForEach(m => areaCTotals.Add(m.AreaId, m.CTotal));

            var letters = new List<string>();
            var hotCitys = new List<Area>();

            foreach (var m in alllist)
            {
                // This walks the children already set on each entity, while GetArea rebuilds
                // children from ParentId.
                foreach (var ct in m.children)
                {
                    // Only the two levels below each rank-3 area get a ChildCount. Areas with no count
                    // row get 0.
                    ct.ChildCount = areaCTotals.ContainsKey(ct.Id) ? areaCTotals[ct.Id] : 0;
                    foreach (var p in ct.children)
                    {
                        p.ChildCount = areaCTotals.ContainsKey(p.Id) ? areaCTotals[p.Id] : 0;
                    }
                }
            }

            alllist.ForEach(m =>
            {
                // Each rank-3 area adds one entry, in alllist order; children starting with "b",
                // "a" and "B" give "A,B".
                var areaCTotalList = m.children.Select(a => a.FirstLetter.ToUpper()).Distinct().OrderBy(c => c).ToArray();
                letters.Add(string.Join(",", areaCTotalList));

                // OrderByDescending is stable, so areas tied on ChildCount keep their list order, and
                // Take(6) returns fewer when a sub-area has under six children.
                m.children.ForEach(p => hotCitys.AddRange(p.children.OrderByDescending(c => c.ChildCount).Take(6)));
            });

            // hotcitys is one flat list, so which sub-area each city came from is not kept.
            return Json(new { alllist = alllist, arealetter = letters, hotcitys = hotCitys }, JsonRequestBehavior.AllowGet);
        }


        public ActionResult GetArea(long pid = 1)
        {
            var alllist = QueryFactory.Query<Area>().ToList();
            // ToDictionary also throws on a repeated AreaId.
            var areaCTotals = getAreaCTotals(QueryFactory).Cast<dynamic>().ToDictionary(m => (long)m.AreaId, m => (int)m.CTotal);

            // When no area has this parent, the result is an empty array.
            var list = alllist.Where(m => m.ParentId == pid).ToList();
            list.ForEach(ct =>
            {
                ct.ChildCount = areaCTotals.ContainsKey(ct.Id) ? areaCTotals[ct.Id] : 0;
                // Each level scans the whole area list again and replaces the entity's children.
                ct.children = alllist.Where(c => c.ParentId == ct.Id).ToList();
                ct.children.ForEach(p =>
                {
                    p.ChildCount = areaCTotals.ContainsKey(p.Id) ? areaCTotals[p.Id] : 0;
                    p.children = alllist.Where(a => a.ParentId == p.Id).ToList();
                    p.children.ForEach(c =>
                    {
                        c.ChildCount = areaCTotals.ContainsKey(c.Id) ? areaCTotals[c.Id] : 0;
                    });
                });
            });

            // Without AllowGet, MVC refuses GET requests for this JSON.
            return Json(list);
        }
    }
}
