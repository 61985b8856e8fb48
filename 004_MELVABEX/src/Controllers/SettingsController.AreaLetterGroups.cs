/*
 * Builds a nested area tree for one first-letter group. Children of the given parent whose first
 * letter matches become the second level, and each level below is found by parent id alone. Every
 * node copies its fields from the dynamic source row and takes its customer count from the
 * matching statistics entry. Fourth-level nodes also go into a flat list shared with the caller.
 * The finished group is appended to the caller's group list, so each call adds exactly one group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using System.Data;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using MELVABEX.Utility;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using MELVABEX.Models.Entity;
using NPOI.SS.Formula.Eval;
using NPOI.HPSF;


namespace MELVABEX.Controllers
{
    public partial class SettingsController : BaseController
    {
        #region 区域设置
        /// <summary>
        /// 按首字母生成一级区域，并逐级填充二、三、四级区域及客户数
        /// </summary>
        private static void AddOneAreaList(string a, long id, IEnumerable<dynamic> areaAllList, List<Areastat> countryData, List<FourAreaList> areatoList, List<OneAreaList> areaArray)
        {
            List<TwoAreaList> twoList = new List<TwoAreaList>();
            OneAreaList one = new OneAreaList();
            one.letter = a;
            // Only this level filters by letter: with id 1 and letter "B", a row with ParentId 1
            // and FirstLetter "A" is skipped.
            List<dynamic> secondList = areaAllList.Where(w => w.FirstLetter == a && w.ParentId == id).ToList();
            foreach (dynamic e in secondList)
            {
                TwoAreaList mo = new TwoAreaList();
                mo.Id = e.Id;
                mo.Data = e.Data;
                mo.ParentId = e.ParentId;
                mo.Letter = e.Letter;
                mo.FirstLetter = e.FirstLetter;
                mo.Sort = e.Sort;
                mo.Type = e.Type;
                mo.Total = e.Total;
                Areastat moStat = countryData.Where(w => w.Id == mo.Id).FirstOrDefault();
                // The first matching statistics entry wins if ids repeat, and an area with no
                // entry gets 0 customers.
                mo.CustomerNum = moStat != null ? moStat.numder : 0;

                List<TreeAreaList> treeList = new List<TreeAreaList>();
                // The third level matches on ParentId alone, with no letter filter, and rescans
                // the whole source list for each second-level node.
                List<dynamic> thirdList = areaAllList.Where(w => w.ParentId == mo.Id).ToList();
                foreach (dynamic i in thirdList)
                {
                    TreeAreaList tree = new TreeAreaList();
                    tree.Id = i.Id;
                    tree.Data = i.Data;
                    tree.ParentId = i.ParentId;
                    tree.Letter = i.Letter;
                    tree.FirstLetter = i.FirstLetter;
                    tree.Sort = i.Sort;
                    tree.Type = i.Type;
                    tree.Total = i.Total;
                    Areastat treeStat = countryData.Where(w => w.Id == tree.Id).FirstOrDefault();
                    tree.CustomerNum = treeStat != null ? treeStat.numder : 0;

                    List<FourAreaList> fourList = new List<FourAreaList>();
                    List<dynamic> lastList = areaAllList.Where(w => w.ParentId == tree.Id).ToList();
                    foreach (dynamic p in lastList)
                    {
                        FourAreaList four = new FourAreaList();
                        four.Id = p.Id;
                        four.Data = p.Data;
                        four.ParentId = p.ParentId;
                        four.Letter = p.Letter;
                        four.FirstLetter = p.FirstLetter;
                        four.Sort = p.Sort;
                        four.Type = p.Type;
                        four.Total = p.Total;
                        Areastat fourStat = countryData.Where(w => w.Id == four.Id).FirstOrDefault();
                        four.CustomerNum = fourStat != null ? fourStat.numder : 0;
                        fourList.Add(four);
                        // Each fourth-level node is added both under its parent and to the
                        // caller's flat list, which accumulates across calls.
                        areatoList.Add(four);
                    }
                    tree.FourList = fourList;
                    treeList.Add(tree);
                }
                mo.TreeList = treeList;
                twoList.Add(mo);
            }
            one.TwoList = twoList;
            // The group is appended even when no second-level rows matched, leaving an empty
            // TwoList under that letter.
            areaArray.Add(one);
        }
        #endregion
    }
}
