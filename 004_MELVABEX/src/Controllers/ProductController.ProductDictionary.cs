/*
 * Loads product setup data and turns dates into Chinese weekday names. GetProductDictionary runs
 * three independent queries through the injected factory, each ordered by Sort: two enabled
 * dictionary lists picked by fixed ids, and all member grades. It returns them together as one
 * JSON result via ToJson. WeekDay is a standalone helper with no shared state.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    public partial class ProductController : BaseController
    {
        [HttpGet]
        public ActionResult GetProductDictionary(ICBCRMQueryFactory factory)
        {
            List<DictionaryData> tyep1 = null, tyep2 = null;
            List<MemberGrade> grades = null;
            #region 最开始读取字典表的的数据没有缓存处理---》这里先直接开放了
            // Each list is loaded with ToList. Disabled rows are dropped, and an id with no rows
            // gives an empty list rather than null.
            tyep1 = factory.Create<DictionaryData>(false, null).Where(x => x.DictionaryId == 100110 && x.Enable == true).OrderBy(m => m.Sort).ToList();
            tyep2 = factory.Create<DictionaryData>(false, null).Where(x => x.DictionaryId == 100111 && x.Enable == true).OrderBy(m => m.Sort).ToList();
            // 商品可购买的会员等级
            grades = factory.Create<MemberGrade>(false, null).OrderBy(m => m.Sort).ToList();
            var data = new
            {
                ProductTypes1 =tyep1,
                ProductTypes2 = tyep2,
                Grades = grades
            };
            // The property names of the anonymous object label the three lists inside the payload
            // that is handed to ToJson.
            return ToJson(true, "", "", data, new Action<SysActionResult>(ParseNoAddByAction));
            #endregion
        }

        /// <summary>
        /// 根据日期算出它是周几 公式：W= [ D + 2 × M + 3 × ( M + 1 ) / 5 + Y + Y / 4 - Y / 100 + Y / 400 ] MOD 7
        ///celender formula=[ D + 2 × M + 3 × ( M + 1 ) / 5 + Y + Y / 4 - Y / 100 + Y / 400 ] MOD 7
        ///D = Day,M = Month,Y = Year
        /// </summary>
        /// <param name="time">日期</param>
        /// <returns>返回汉字表示的周几</returns>
        public string WeekDay(DateTime time)
        {
            int year = 0;//D = Day,M = Month,Y = Year
            int month = 0;
            int day = 0;
            int week = 0;
            string weekName = "";
            day = time.Day;
            month = time.Month;
            year = time.Year;
            // January and February count as months 13 and 14 of the previous year, so a leap day
            // ends the counted year instead of shifting March onward.
            if (month == 1) 
            {
                month += 12;
                year--;
            }
            else if(month == 2)
            {
                month += 12;
                year--;
            }
            // Every division truncates, so for month 13 the term 3 × 14 / 5 gives 8, not 8.4. All
            // terms are non-negative, so the result lies in 0 to 6.
            week = (day + 2 * month + 3 * (month + 1) / 5 + year + year / 4 - year / 100 + year / 400) % 7;
            switch (week)
            {
                // Index 0 means Monday, running up to 6 for Sunday.
                case 0:
                    weekName = "星期一";
                    break;
                case 1:
                    weekName = "星期二";
                    break;
                case 2:
                    weekName = "星期三";
                    break;
                case 3:
                    weekName = "星期四";
                    break;
                case 4:
                    weekName = "星期五";
                    break;
                case 5:
                    weekName = "星期六";
                    break;
                case 6:
                    weekName = "星期日";
                    break;
                default:
                    weekName = "";
                    break;
            }
            return weekName;
        }
    }
}
