/*
 * Two attendance actions share this controller: one replaces a check-in record's picture, saving
 * through the factory's repository after a permission check and an ownership check, and the other
 * passes a coordinate pair to checkInCheck and returns the resulting state as JSON.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    public partial class HRController : BaseController
    {
        [SysLogFilter("上传考勤签到图片")]
        public ActionResult CheckInUpdatePic(ICBCRMQueryFactory factory, MemberShip memberShip, long id, string picture)
        {
            if (!memberShip.HasAuthorize(6060312L, 0L, AuthCheckBehavior.Return))
            {
                return ToJson(false, "没有权限");
            }
            var query = factory.Create<CheckIn>();
            var item = query.Where(p => p.Id == id).FirstOrDefault();
            if (item == null)
            {
                return ToJson(false, "找不到该考勤记录");
            }
            // Only the user who added the record may change its picture; anyone else gets an error
            // and nothing is saved.
            if (item.AddBy.Id != memberShip.Current.Id)
            {
                return ToJson(false, "该记录不属于当前用户，不能上传照片");
            }
            item.Picture = picture;
            factory.Repository.Update(item);
            factory.Repository.SubmitChange();
            return ToJson(true, "上传照片成功");
        }

        public ActionResult CheckInCheck(ICBCRMQueryFactory factory, MemberShip memberShip, double lng, double lat)
        {
            string reason;
            CheckInConfig config;
            List<CheckIn> lastCheckIns;
            var checkInState = checkInCheck(factory, memberShip, lng, lat, out reason, out config, out lastCheckIns);
            // A null state means the check failed and reason carries the message; config and
            // lastCheckIns are not used by this action.
            if (checkInState == null)
            {
                return ToJson(false, reason);
            }
            return ToJson(true, "", data: checkInState);
        }
    }
}
