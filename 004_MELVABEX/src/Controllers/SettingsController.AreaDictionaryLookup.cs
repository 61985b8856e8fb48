/*
 * Serves area and data-dictionary records as JSON, using the query factory passed into each
 * action. Each action builds a query on the factory, filters and sorts by the Sort field, and
 * hands the result to ToJson with a success flag and message. The area actions also pass a
 * ParseAddByAction callback to ToJson. AreaByNum joins the available areas with per-area totals
 * from getAreaCTotals, builds a tree from root 0 with parseAreaTree, and picks the six entries
 * with the highest Number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Utils;
using Brivenex.QDF.IDAL;
using System.Linq.Expressions;
using MELVABEX.Models.Entity;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 系统应用设置
    /// </summary>
    public partial class SettingsController : BaseController
    {
        #region 地区接口
        /// <summary>
        /// 获取所有地区
        /// </summary>
        public ActionResult GetAllArea(string key, ICBCRMQueryFactory factory)
        {
            // Loads every Area row with no filter, so the response grows with the whole table.
            var list = factory.Query<Area>().ToList();
            return ToJson(true, "", "获取成功", list);
        }
        #endregion

        #region 字典接口
        /// <summary>
        /// 根据父ID查询字典列表
        /// </summary>
        [HttpGet]
        [SysLogFilter("查看数据字典")]
        public ActionResult Dictionary(ICBCRMQueryFactory factory, long id)
        {

            // Matches on DictionaryId, not ParentId, and hands over the ordered query without
            // calling ToList.
            var list = factory.Query<DictionaryData>().Where(a => a.DictionaryId==id).OrderBy(a => a.Sort);
            return ToJson(true, "", "获取成功", list);
        }

        /// <summary>
        /// 查询单条字典详情
        /// </summary>
        [HttpGet]
        public ActionResult DictionaryById(ICBCRMQueryFactory factory, long id)
        {
            DictionaryData dataEntity = null;
            // FirstOrDefault yields null when no Id matches, and ToJson is still called with
            // success true.
            dataEntity = factory.Query<DictionaryData>().Where(a => a.Id == id).FirstOrDefault();
            return ToJson(true, "", "获取成功", dataEntity);
        }

        /// <summary>
        /// 查询字典子列表
        /// </summary>
        [HttpGet]
        public ActionResult DictionaryAndChild(ICBCRMQueryFactory factory, long id)
        {
            // Loads the whole table once, so the Child lookups in the loop filter this in-memory
            // list instead of issuing one query per item.
            var list = factory.Query<DictionaryData>().ToList();
            var data = list.Where(a => a.DictionaryId == id).OrderBy(a => a.Sort).ToList();
            foreach (var item in data)
            {
                // Only one level is attached: if id 5 has items A and B, each gets its direct
                // children by ParentId, but those children's Child is left as loaded.
                item.Child = list.Where(a => a.ParentId == item.Id).OrderBy(a=>a.Sort).ToList();
            }

            return ToJson(true, "", "获取成功", data);
        }

        /// <summary>
        /// 根据父ID查询字典子列表
        /// </summary>
        [HttpGet]
        [SysLogFilter("查看数据字典子项列表")]
        public ActionResult DictionaryParent(ICBCRMQueryFactory factory,long id)
        {

            // Returns the direct children of id by ParentId, ordered by Sort.
            var list = factory.Query<DictionaryData>()
                .Where(a => a.ParentId == id)
                .OrderBy(a => a.Sort);
            return ToJson(true, "", "获取成功", list);
        }

        #endregion
        
        #region 地区树
        /// <summary>
        /// 根据父ID查询地区树列表
        /// </summary>
        [HttpGet]
        [SysLogFilter("查看地区列表")]
        public ActionResult Area(ICBCRMQueryFactory factory, long id)
        {

            var list = factory.Query<Area>().Where(a => a.ParentId == id).OrderBy(a=>a.Sort).ToList();
            return ToJson(true, "", "获取成功", list, a => this.ParseAddByAction(a));
        }
        #endregion

        #region 地区列表带客户数
        /// <summary>
        /// 地区列表带客户数
        /// </summary>
        [HttpGet]
        [SysLogFilter("查看地区列表和客户数")]
        public ActionResult AreaByNum(ICBCRMQueryFactory factory)
        {
            List<Area> list;

            //查询所有可用数据
            List<Area> data = factory.Create<Area>().Where(a=>a.InRecycleBin==false && string.IsNullOrEmpty(a.FirstLetter)==false).ToList();

            //[{'id':id,'number':number}]
            var areaCustomTotalsData = getAreaCTotals(factory);


            Dictionary<long, int> areaCTotals = new Dictionary<long, int>();
            areaCustomTotalsData.ForEach(a =>
            {
                // id and number are read dynamically and parsed from strings; a non-numeric value
                // makes Parse throw, and a repeated id makes Add throw.
                areaCTotals.Add(long.Parse(((dynamic)a).id), int.Parse(((dynamic)a).number));
            });

            //开放城市树
            list = parseAreaTree(data, 0, areaCTotals);

            List<string> letters = new List<string>();

            List<Area> hotCitys = new List<Area>();
            // OrderByDescending is stable, so areas with equal Number keep their tree order when
            // the top six are taken.
            hotCitys = list.OrderByDescending(a => a.Number).Take(6).ToList();

            var rs = new
            {
                letters = letters,
                hotCitys = hotCitys,
                areaList = list
            };
            return ToJson(true, "", "获取成功", rs, a => this.ParseAddByAction(a));
        }
        #endregion
        
    }
}
