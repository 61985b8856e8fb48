/*
 * Serves check-in settings: each submit action makes the stored check-in time or check-in location
 * records match the list posted by the client, and a read action returns the current location
 * records. Each submit first checks a permission code, then saves posted items with Id 0 as new,
 * updates items with a nonzero Id, deletes stored records missing from the list, and submits all
 * changes in one call.
 */
using MELVABEX.Controllers;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Data;
namespace MELVABEX.Controllers
{
    public partial class SettingsController : BaseController
    {
        /// <summary>
        /// 提交考勤时间设置
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="memberShip"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("提交考勤时间设置")]
        public ActionResult CheckInTimeSubmit(ICBCRMQueryFactory factory, MemberShip memberShip, List<CheckInConfig> list)
        {
            if (!memberShip.HasAuthorize(9160003l))
            {
                return ToJson(false, "权限不足", "", null, null);
            }
            // Only records not in the recycle bin are loaded, so recycled records are never chosen
            // for deletion here.
            var dlist = factory.Create<CheckInConfig>().Where(c => c.InRecycleBin == false).ToList(); //全部考勤时间设置
            var alist = list.Where(c => c.Id == 0).ToList();
            var ulist = list.Where(c => c.Id != 0).ToList();
            // A stored record is deleted when its Id is not among the posted nonzero Ids. For
            // example, stored Ids 1, 2, 3 and posted Ids 0, 2 give one new record, an update of 2,
            // and deletes of 1 and 3. An empty posted list deletes every loaded record.
            var delist = dlist.Where(c => list.Where(t => t.Id != 0).Select(t => t.Id).Contains(c.Id) == false).ToList();
            alist.ForEach(c => factory.Repository.Save(c));
            ulist.ForEach(c => factory.Repository.Update(c));
            delist.ForEach(c => factory.Repository.Delete(c));
            // The saves, updates and deletes queued above are submitted together in this single
            // call.
            factory.Repository.SubmitChange();
            return ToJson(true, "保存成功", "");
        }

        [SysLogFilter("查看考勤地点设置")]
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult CheckInArea(ICBCRMQueryFactory factory, MemberShip memberShip)
        {
            // The same recycle-bin filter as the submit actions, so the client sees exactly the
            // records a submit would compare against.
            var list = factory.Query<CheckInArea>().Where(c => c.InRecycleBin == false).ToList();
            return ToJson(true, "", "", list, ParseAddByAction);
        }

        /// <summary>
        /// 提交考勤地点设置
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="memberShip"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("提交考勤地点设置")]
        public ActionResult CheckInAreaSubmit(ICBCRMQueryFactory factory, MemberShip memberShip, List<CheckInArea> list)
        {
            if (!memberShip.HasAuthorize(9160003l))
            {
                return ToJson(false, "权限不足", "", null, null);
            }
            var dlist = factory.Create<CheckInArea>().Where(c => c.InRecycleBin == false).ToList(); //全部考勤地点设置
            var alist = list.Where(c => c.Id == 0).ToList();
            var ulist = list.Where(c => c.Id != 0).ToList();
            // Same matching as for time settings: any loaded location whose Id is not posted is
            // removed.
            var delist = dlist.Where(c => list.Where(t => t.Id != 0).Select(t => t.Id).Contains(c.Id) == false).ToList();
            alist.ForEach(c => factory.Repository.Save(c));
            ulist.ForEach(c => factory.Repository.Update(c));
            delist.ForEach(c => factory.Repository.Delete(c));
            factory.Repository.SubmitChange();
            return ToJson(true, "保存成功", "");
        }

    }
}
