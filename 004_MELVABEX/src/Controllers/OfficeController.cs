/*
 * Serves the office workbench: Index loads the current user's six highest-Id calendar entries and
 * daily reports that are not in the recycle bin and returns both as one JSON payload. The two
 * article actions only render their views, and the class also holds shared message constants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using System.IO;
using MELVABEX.Models;
using NHibernate.Criterion;
using NHibernate.Linq;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 办公工作台操作
    /// </summary>
    public partial class OfficeController : BaseController
    {
        #region 公共字段 
        /// <summary>
        /// 非常抱歉，您没有此功能的权限！
        /// </summary>
        protected const string NOAUTHMESSAGE = "非常抱歉，您没有此功能的权限";
        /// <summary>
        /// 数据获取失败
        /// </summary>
        protected const string DATANOTEXITS = "数据不存在或已经被删除！";

        private Dictionary<string, long> carDids = new Dictionary<string, long>() { {"where_insure", 1291} };
        #endregion
        #region 办公工作台视图

        /// <summary>
        /// 办公工作台首页
        /// </summary>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [SysLogFilter("查看办公工作台")]
        public ActionResult Index(ICBCRMQueryFactory factory, MemberShip memberShip)
        {
            // Filters by memberShip.Current.Id, so Current must be set. ToList loads every
            // matching row before Take keeps the first six by descending Id.
            var Noticeitem = factory.
                            Create<MELVABEX.Models.Entity.Calendars>().
                            Where(c => c.AddBy.Id == memberShip.Current.Id && c.InRecycleBin == false).
                            OrderByDescending(c => c.Id).
                            ToList().Take(6);

            // Same query pattern as the calendar list, applied to daily reports.
            var DailyReportItem = factory.
                              Create<MELVABEX.Models.Entity.DailyReport>().
                              Where(c => c.AddBy.Id == memberShip.Current.Id && c.InRecycleBin == false).
                              OrderByDescending(c => c.Id).
                              ToList().Take(6);

            // If the user has no rows, both keys still return an empty sequence rather than null.
            return ToJson(true, "", "获取数据成功", new { DailyReportData = DailyReportItem, calendarsData = Noticeitem }, ParseAddByAction);
        }
        #endregion

        #region 咨询管理WorkSpace

        /// <summary>
        /// 文章管理首页
        /// </summary>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult ArticlesIndex(ICBCRMQueryFactory factory, MemberShip memberShip)
        {
            return View();
        }

        /// <summary>
        /// Like ArticlesIndex, this renders its view without querying any data.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult ArticlesView(ICBCRMQueryFactory factory, MemberShip memberShip)
        {
            return View();
        }
        #endregion
    }
}
