/*
 * Adds or updates, lists and soft-deletes check-in area records as JSON actions through the
 * repository of a lazily obtained query factory. Each write is followed by SubmitChange. A deleted
 * area is flagged InRecycleBin rather than removed, so the list and the duplicate check both skip
 * it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Brivenex.QDF.IDAL;
using MELVABEX.Models.Entity;
using Newtonsoft.Json;
using MELVABEX.Utils;
using NHibernate;
using NHibernate.Criterion;
using MELVABEX.Utility;

namespace MELVABEX.Controllers
{
    public partial class SettingsController : BaseController
    {
        #region  员工签到功能


        /// <summary>
        /// 添加员工签到区域记录
        /// </summary>
        /// <param name="checkInArea"></param>
        /// <returns></returns>
        public JsonResult AddCheckInArea(CheckInArea checkInArea)
        {
            // Because && binds tighter than ||, this finds the row with the same Id whether or not
            // it is recycled, plus any unrecycled row at the same Province, City and POI.
            List<CheckInArea> checkInAreaes = QueryFactory.Repository.Queryable<CheckInArea>().Where(m => m.Id == checkInArea.Id || m.InRecycleBin == false && (m.Province == checkInArea.Province && m.City == checkInArea.City
                              && m.POI == checkInArea.POI))
                              .ToList();
            // An Id match takes priority, so an existing area is updated even if another area
            // shares its location.
            if (checkInAreaes.Any(m => m.Id == checkInArea.Id))
            {
                CheckInArea oldCheckInArea = checkInAreaes.First(c => c.Id == checkInArea.Id);//查找是否存在该区域
                QueryFactory.Repository.Update<CheckInArea>(checkInArea, oldCheckInArea); //更新区域信息
                QueryFactory.Repository.SubmitChange();
            }
            else if (checkInAreaes.Any())
            {
                // Reached only when no Id matched but the location is already taken by an
                // unrecycled area, so nothing is saved.
                return Json(new { success = false, message = "该城市的签到区域已建立," }); //提示用户该城市签到区域已创建
            }
            else
            {
                checkInArea.ExtendValue<CheckInArea>("IsEnable", true);//若不设置值该字段值为空
                QueryFactory.Repository.Save(checkInArea);//执行保存功能
                QueryFactory.Repository.SubmitChange();
            }

            return Json(new { success = true, message = "保存区域信息成功" });
        }



        /// <summary>
        /// 获取员工签到区域列表
        /// </summary>
        /// <returns></returns>
        public JsonResult GetCheckInAreas()
        {
            // Soft-deleted areas are filtered out here, and AllowGet lets this JSON be fetched by
            // GET.
            var checkInAreas = QueryFactory.Repository.Queryable<CheckInArea>().Where(c => c.InRecycleBin == false).ToList();

            return Json(new { success = true, message = "获取区域信息成功", checkInAreas = checkInAreas }, JsonRequestBehavior.AllowGet);

        }

        /// <summary>
        /// 删除员工签到区域
        /// </summary>
        /// <param name="checkInArea"></param>
        /// <returns></returns>
        public JsonResult DeleteCheckInArea(CheckInArea checkInArea)
        {
            // First fails if no area has this Id.
            var oldCheckInArea = QueryFactory.Repository.Queryable<CheckInArea>().First(c => c.Id == checkInArea.Id);
            // Only the InRecycleBin flag is carried into the update, so the row stays stored but
            // drops out of the list and the duplicate check.
            QueryFactory.Repository.Update<CheckInArea>(
                new CheckInArea().ExtendValue<CheckInArea>("InRecycleBin", true),
                oldCheckInArea);
            QueryFactory.Repository.SubmitChange();
            return Json(new { success = true, message = "删除区域信息成功" });
        }
        #endregion

        /// <summary>应用的查询工厂（NRepository/Repository）</summary>
        protected ICBCRMQueryFactory QueryFactory
        {
            // The factory is fetched once per controller instance and reused after that.
            get { return queryFactory ?? (queryFactory = MELVABEXAppContext.GetQueryFactory()); }
        }
        private ICBCRMQueryFactory queryFactory;

    }
}
