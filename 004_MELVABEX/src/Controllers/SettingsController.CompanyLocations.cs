/*
 * Serves settings endpoints that read the company record and the area hierarchy, returning each
 * result through ToJson with a success flag. The company detail resolves its stored country,
 * province, city and district ids against an in-memory list of live areas and builds display names
 * from them. The location listing flattens every live area with its parent's name. The
 * area-locations endpoint combines two raw SQL queries run through NRepository.Find with an
 * in-memory area list. It narrows the children of a requested parent and gathers the children of
 * ids that getOneOrOthersList adds to a shared string list.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using System.Text;
using Brivenex.QDF.IDAL;
using Brivenex.QDF.LinqToHqlProvider;


namespace MELVABEX.Controllers
{
    public partial class SettingsController : BaseController
    {
        /// <summary>
        /// 获取单位信息
        /// </summary>
        /// <returns></returns>
        [SysLogFilter("查看单位信息")]
        [HttpGet]
        public ActionResult DetailCompanyInfo(ICBCRMQueryFactory factory)
        {
            // Only the first company record is used; when there is none, all display strings stay
            // empty and model is returned as null.
            var model = factory.Create<CompanyInfo>().FirstOrDefault();
            var dictionaries = factory.Create<DictionaryData>().Where(i => i.DictionaryId == 100014);
            var DictionaryDisplay = "";
            var CountryDisplay = "";
            var ProvinceDisplay = "";
            var CityDisplay = "";
            var AreaDisplay = "";
            if (model != null)
            {
                // All live areas are loaded once so the four id lookups below run in memory
                // instead of as separate queries.
                List<Area> ListArea = factory.Create<Area>().Where(i => i.InRecycleBin == false).ToList();
                var CityId = model.CityId;
                var ProvinceId = model.ProvinceId;
                var CountryId = model.CountryId;
                var AreaId = model.AreaId;

                // DictionaryDisplay joins the found names in country, province, city, district
                // order with no separator, and a level that is not found is skipped: names "A",
                // "B", no city and district "D" give "ABD".
                var Country = ListArea.FirstOrDefault(i => i.Id == CountryId);
                if (Country != null)
                {
                    DictionaryDisplay = DictionaryDisplay + Country.Data;
                }
                var Province = ListArea.FirstOrDefault(i => i.Id == ProvinceId);
                if (Province != null)
                {
                    DictionaryDisplay = DictionaryDisplay + Province.Data;
                }
                var City = ListArea.FirstOrDefault(i => i.Id == CityId);
                if (City != null)
                {
                    DictionaryDisplay = DictionaryDisplay + City.Data;
                }
                var Area = ListArea.FirstOrDefault(i => i.Id == AreaId);
                if (Area != null)
                {
                    DictionaryDisplay = DictionaryDisplay + Area.Data;
                }
                // The same four lookups also fill the per-level fields sent under Extend.
                if (Country != null)
                {
                    CountryDisplay = Country.Data;
                }
                if (Province != null)
                {
                    ProvinceDisplay = Province.Data;
                }
                if (City != null)
                {
                    CityDisplay = City.Data;
                }
                if (Area != null)
                {
                    AreaDisplay = Area.Data;
                }
            }
            return ToJson(true, "", MagicWords.ReadSuccessfully, new { model, dictionaries, DictionaryDisplay,
                Extend = new { CountryDisplay, ProvinceDisplay, CityDisplay, AreaDisplay } });
        }

        /// <summary>
        /// 查看城市列表
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [SysLogFilter("查看城市列表")]
        public ActionResult GetLocations(ICBCRMQueryFactory factory)
        {
            List<Location> location;
            // The whole live area list is materialized first because each entry's parent name is
            // looked up in it.
            List<Area> list = factory.Create<Area>().Where(x => x.InRecycleBin == false).ToList();
            // The parent name is looked up only when ParentId is zero or more; a negative parent
            // gives "", and a parent that is not in the live list gives null.
            location = list.Select(item => new Location
            {
                Id = item.Id,
                Name = item.Data,
                PId = (long)item.ParentId,
                PName = (item.ParentId >= 0) ? list.Where(item2 => item2.Id == item.ParentId).Select(item3 => item3.Data).FirstOrDefault() : ""
            }).ToList();
            return ToJson(true, "", MagicWords.ReadSuccessfully, location);
        }

        /// <summary>
        /// Returns the children of area id, limited for type "location", together with the areas
        /// under each id collected by getOneOrOthersList and the leaf areas found by SQL.
        /// </summary>
        [SysLogFilter("查看城市列表")]
        [HttpGet]
        public ActionResult GetAreaLocations(ICBCRMQueryFactory factory, long id, string type)
        {
            StringBuilder a = new StringBuilder();
            // Selects distinct live areas that have a linked resource row with resourcetableid
            // 1272 and a parent other than -1, sorted by name; only Id and Name are kept, and PId
            // is left empty.
            a.Append("SELECT DISTINCT A.Id,A.Name,ARI.resourcevalue,ARI.resourceid FROM dbo.tcore_area A,dbo.tcore_area_resource_info ARI WHERE A.Id=ARI.resourceid and A.InRecycleBin=0 and ARI.resourcetableid=1272 and a.PId<>-1 ORDER BY A.Name");
            DataSet ds = (DataSet)factory.NRepository.Find(a.ToString());
            List<Areastat> CountryData = new List<Areastat>();
            // Ids are parsed with long.Parse, so a non-numeric Id would throw here.
            foreach (DataRow item in ds.Tables[0].Rows)
            {
                Areastat r = new Areastat();
                r.Id = long.Parse(item["Id"].ToString());
                r.Name = item["Name"].ToString();
                r.PId = "";
                CountryData.Add(r);
            }
            StringBuilder b = new StringBuilder();

            b.Append(@"select b.* from (
");
            // Each branch keeps live areas with a parent other than -1 whose Id is not the pid of
            // any live area, that is, areas with no live children; PName comes from the left join
            // on the row's own Id.
            b.Append(@"select  distinct tcore_area.Id as Id,Name,tcore_area.PId,PName,'Level1'	co3 FROM dbo.tcore_area Left Join
						(SELECT Id AS PId,Name AS PName	FROM dbo.tcore_area WHERE InRecycleBin =0  )tcore_area2 
						On tcore_area2.PId = tcore_area.Id
						 Where tcore_area.InRecycleBin =0  and tcore_area.PId !=-1
						 And tcore_area.Id Not In(Select pid From dbo.tcore_area Where InRecycleBin =0 )
");
            b.Append(@"UNION All
");
            b.Append(@"select distinct tcore_area.Id as Id,Name,tcore_area.PId,PName,'Level2'		co3 FROM dbo.tcore_area Left Join
						(SELECT Id AS PId,Name  AS PName	FROM dbo.tcore_area WHERE InRecycleBin =0 )tcore_area2 
						ON tcore_area2.PId = tcore_area.Id
						Where tcore_area.InRecycleBin =0 and tcore_area.PId !=-1 
						And tcore_area.Id Not In(Select pid From dbo.tcore_area Where InRecycleBin =0 )
");
            b.Append(@"union all
");
            b.Append(@"select distinct tcore_area.Id as Id,Name,tcore_area.PId,PName,'Level3'		co3 FROM dbo.tcore_area Left Join
						(SELECT Id AS PId,Name AS PName	FROM dbo.tcore_area WHERE InRecycleBin =0)tcore_area2 On tcore_area2.PId = tcore_area.Id
						Where tcore_area.InRecycleBin =0 and tcore_area.PId !=-1 And tcore_area.Id Not In(Select pid From dbo.tcore_area Where InRecycleBin = 0)
");
            b.Append(@"union all
");
            b.Append(@"select distinct tcore_area.Id as Id,Name,tcore_area.PId,PName,'Level4' 	co3 FROM dbo.tcore_area Left Join
						(SELECT Id AS PId,Name  AS PName	FROM dbo.tcore_area WHERE InRecycleBin =0 )tcore_area2 
						 On tcore_area2.PId = tcore_area.Id
						Where tcore_area.InRecycleBin =0 and tcore_area.PId !=-1 
						 And tcore_area.Id Not In(Select pid From dbo.tcore_area Where InRecycleBin = 0)
) b
where b.co3 = 'Level1'
order by LEN(b.Id) desc");
            // The outer filter keeps only rows tagged Level1 and orders them by the digit length
            // of Id, longest first, so 1005 comes before 87; PId is kept as a string.
            ds = (DataSet)factory.NRepository.Find(b.ToString());
            List<Areastat> AreaData = new List<Areastat>();
            foreach (DataRow item in ds.Tables[0].Rows)
            {
                Areastat r = new Areastat();
                r.Id = long.Parse(item["Id"].ToString());
                r.Name = item["Name"].ToString();
                r.PId = item["PId"].ToString();
                AreaData.Add(r);
            }
            // Areas are projected to FourAreaList so that the parent id is a plain long for the
            // comparisons below.
            List<FourAreaList> AreaAllList = factory.Create<Area>().Where(x => x.InRecycleBin == false).ToList()
                .Select(x => new FourAreaList { Id = x.Id, Data = x.Data, ParentId = (long)x.ParentId }).ToList();
            // Only direct children of the requested id are considered.
            List<FourAreaList> areas = AreaAllList.Where(x => x.ParentId == id).ToList();
            if (type == "location")
            {
                // For "location" requests, only children that also appear in the resource-linked
                // result of the first query are kept.
                areas = areas.Where(x => CountryData.Any(c => c.Id == x.Id)).ToList();
            }
            List<string> Alist = new List<string>();
            List<long> aIds = new List<long>();
            if (aIds.Count == 0)
            {
                aIds.Add(-1);
            }
            // Each remaining child's name, its id as text and the resource-linked list are passed
            // to getOneOrOthersList, which may add to Alist; duplicates are removed afterwards so
            // that no parent's children are added twice.
            areas.ForEach(p => getOneOrOthersList(p.Data, Alist, p.Id.ToString(), CountryData));
            Alist = Alist.Distinct().ToList();
            List<FourAreaList> AreatoList = new List<FourAreaList>();
            List<OneAreaList> AreaArray = new List<OneAreaList>();
            Alist.ForEach((q) =>
            {
                // Entries are parsed with long.Parse, so Alist must hold numeric ids; the children
                // of each id are appended in Alist order.
                AreatoList.AddRange(AreaAllList.Where(x => x.ParentId == long.Parse(q)).ToList());
            });

            // The CountryData key carries the leaf-area result of the second query, not the
            // resource-linked list named CountryData above.
            var restful = new
            {
                AreatoList = AreatoList,
                Alist = Alist,
                AreaArray = AreaArray,
                CountryData = AreaData
            };

            return ToJson(true, "", MagicWords.ReadSuccessfully, restful);
        }

    }
}
