/*
 * Turns a flat list of areas into a letter-grouped, three-level grid and renders it through the
 * _GridList partial view. Both actions group areas by first letter and use the direct children of
 * the given parent id as the second level. Each child's own children form the third level, and the
 * result comes back as Status 1 with the rendered HTML. The second action differs in that it
 * overwrites every Total with a count looked up in the supplied stats rows, defaulting to 0.
 */
using System.Collections.Generic;
using MELVABEX.Utility;
using MELVABEX.Models;
using System;
using System.Web.Mvc;

using System.Linq;
using System.Data;
using Newtonsoft.Json;
using MELVABEX.Models.Entity;
using System.Security.Cryptography;



namespace MELVABEX.Controllers
{
    public partial class SettingsController : BaseController
    {

        //--地区变更排序---

        public object DoAreaOrderChange(long id,string type, List<FourAreaList> AreaList )
        {
            // Letter keys are kept in first-seen order, and this order sets the order of groups in
            // the grid.
            var Alist = new List<string>();

            var aIds = new List<long>();

            // The third level is looked up in this copy of the input.
            var aIdsList = AreaList.ToList();


            // Alist gets one entry per distinct letter of the areas with a positive Id, so each
            // letter group is built once. An empty AreaList
            // yields an empty grid.
            AreaList.ForEach(m =>
            {
                // Only positive-Id areas add letters, but areas with Id 0 or less can still become
                // grid rows if their ParentId equals id.
                if (m.Id > 0)
                {
                    if (!Alist.Contains(m.FirstLetter))
                        Alist.Add(m.FirstLetter);

                    aIds.Add(m.Id);
                }
            });

            var AreaArray = new List<OneAreaList>();


            Alist.ForEach(a =>
            {
                var TwoList = new List<TwoAreaList>();

                // A letter still gets a group when none of its areas is a direct child of id, and
                // that group has an empty TwoList.
                var cIdsList = AreaList.Where(w => w.FirstLetter == a && w.ParentId == id).ToList();
                foreach (var e in cIdsList)
                {
                    var mo = new TwoAreaList();
                    mo.Id = e.Id;
                    mo.Data = e.Data;

                    mo.ParentId = e.ParentId;
                    mo.Letter = e.Letter;
                    mo.FirstLetter = e.FirstLetter;

                    mo.Sort = e.Sort;
                    mo.Type = e.Type;

                    mo.Total = e.Total;



                    var TreeList = new List<TreeAreaList>();


                    // The third level is every area whose ParentId is this row's Id, in list order
                    // and with no letter filter; grandchildren of these rows are not looked up.
                    var bIdsList = aIdsList.Where(w => w.ParentId == mo.Id).ToList();
                    foreach (var ms in bIdsList)
                    {
                        var tree = new TreeAreaList();


                        tree.Letter = ms.Letter;
                        tree.Id = ms.Id;
                        tree.FirstLetter = ms.FirstLetter;
                        tree.Sort = ms.Sort;

                        tree.ParentId = ms.ParentId;

                        tree.Data = ms.Data;
                        tree.Type = ms.Type;
                        tree.Total = ms.Total;

                        TreeList.Add(tree);
                    }

                    mo.TreeList = TreeList;


                    TwoList.Add(mo);
                }


                var oneArea = new OneAreaList();

                oneArea.letter = a;
                oneArea.TwoList = TwoList;


                AreaArray.Add(oneArea);
            });

            // The grid comes back as rendered markup under ViewName with Status 1, not as a view
            // result.
            return new
            {
                Status = 1,
                ViewName = RenderViewToString(ControllerContext, "_GridList", AreaArray, ViewData, TempData),


            };

        }



        //--地区变更排序---

        public object DoAreaOrderChangetwo(long id, string type, List<FourAreaList> AreaList, List<MELVABEX.Models.Entity.Areastat> CountryData)
        {
            // Here Alist keeps duplicates, and the Distinct call below removes them before
            // grouping.
            var Alist = new List<string>();

            var aIds = new List<long>();

            var aIdsList = AreaList.ToList();


            AreaList.ForEach(m =>
            {
                if (m.Id > 0)
                {
                    Alist.Add(m.FirstLetter);

                    aIds.Add(m.Id);
                }
            });

            var AreaArray = new List<OneAreaList>();

            // Adds every positive-Id letter a second time; repeated letters are skipped when
            // the groups below are built, so each group is rendered once.
            foreach(var m in AreaList){

                if (m.Id > 0)
                {
                    Alist.Add(m.FirstLetter);

                    aIds.Add(m.Id);
                }
            }


            // Distinct keeps first-occurrence order, so groups appear in the order their letters
            // first occur in AreaList.
            Alist.Distinct().ToList().ForEach(a =>
            {
                var TwoList = new List<TwoAreaList>();

                var cIdsList = AreaList.Where(w => w.FirstLetter == a && w.ParentId == id).ToList();
                foreach (var e in cIdsList)
                {
                    var mo = new TwoAreaList();
                    mo.Id = e.Id;
                    mo.Data = e.Data;

                    mo.ParentId = e.ParentId;
                    mo.Letter = e.Letter;
                    mo.FirstLetter = e.FirstLetter;

                    mo.Sort = e.Sort;
                    mo.Type = e.Type;

                    mo.Total = e.Total;

                    // Second-level rows need an exact match of Label to Data, and only the first
                    // matching stats row is used. The Total copied from AreaList is always
                    // replaced, either by the stats count or by 0.
                    var CountryDatas = CountryData.Where(s => s.Label == e.Data).FirstOrDefault();
                    if (CountryDatas != null)
                    { 
                      // The stats row's count (numder) becomes the Total.
                      mo.Total = Convert.ToInt32(CountryDatas.numder);
                    }
                    else {
                         
                      mo.Total = 0;
                     
                    }

                    var TreeList = new List<TreeAreaList>();


                    var bIdsList = aIdsList.Where(w => w.ParentId == mo.Id).ToList();
                    foreach (var ms in bIdsList)
                    {
                        var tree = new TreeAreaList();


                        tree.Letter = ms.Letter;
                        tree.Id = ms.Id;
                        tree.FirstLetter = ms.FirstLetter;
                        tree.Sort = ms.Sort;

                        tree.ParentId = ms.ParentId;

                        tree.Data = ms.Data;
                        tree.Type = ms.Type;
                        tree.Total = ms.Total;

                        
                        // Third-level rows match loosely. The name is stripped of the 省, 市, ethnic
                        // and 自治区 suffixes and cut before 自治州, and the first stats row whose Label
                        // contains what remains is used. For example, 广西壮族自治区 loses 壮族 and then
                        // 自治区 to give 广西, and 延边朝鲜族自治州 splits to 延边朝鲜族.
                        Areastat m = CountryData.Where(s =>
                        {
                            var bb = tree.Data.Replace("省", "").Replace("回族", "").Replace("壮族", "").Replace("维吾尔", "").Replace("自治区", "").Replace("市", "").Replace("维吾尔自治区", "");
                            string[] stringSeparators = new string[] { "自治州" };//分隔符

                            var b = bb.Split(stringSeparators, StringSplitOptions.None);

                            return s.Label.Contains(b[0]);
                        }).FirstOrDefault();

                        if (m != null)
                        {
                            // A count outside the Int32 range makes Convert.ToInt32 throw, which
                            // ends the whole request.
                            tree.Total = Convert.ToInt32(m.numder);
                        }
                        else
                        {

                            // Unmatched third-level rows show 0, the same as unmatched
                            // second-level rows.
                            tree.Total = 0;

                        }

                        TreeList.Add(tree);
                    }

                    mo.TreeList = TreeList;


                    TwoList.Add(mo);
                }


                var oneArea = new OneAreaList();

                oneArea.letter = a;
                oneArea.TwoList = TwoList;


                AreaArray.Add(oneArea);
            });

            return new
            {
                Status = 1,
                ViewName = RenderViewToString(ControllerContext, "_GridList", AreaArray, ViewData, TempData),


            };

        }
    }
}
