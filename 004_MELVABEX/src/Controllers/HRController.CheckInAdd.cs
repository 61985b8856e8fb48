/*
 * Records one attendance sign-in or sign-out for the current member. Coordinates are parsed from
 * the submitted model, and checkInCheck decides whether the action is allowed, also returning the
 * attendance config and the member's check-ins. The config's end-of-sign-in and leave times then
 * set the record's status. Finally the record is stamped with the submitter and saved.
 */
using System;
using System.Web.Mvc;
using MELVABEX.Utils;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using System.Collections.Generic;
using System.Web;
using System.Dynamic;
using NPOI.HSSF.UserModel;
using Newtonsoft.Json;
using Brivenex.QDF.Core;
using NPOI.XSSF.UserModel;

namespace MELVABEX.Controllers
{
    public partial class HRController : BaseController
    {
        #region 考勤签到
        /// <summary>
        /// 新增考勤签到
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="memberShip"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        [SysLogFilter(("新增考勤签到"))]
        public ActionResult CheckInAdd(ICBCRMQueryFactory factory, MemberShip memberShip, CheckIn model)
        {
            #region 调取考勤范围
            double latitude;//纬度
            double longitude;//经度
            // An unparseable or null coordinate string leaves the value at 0 rather than stopping
            // the request.
            double.TryParse(model.Latitude, out latitude);
            double.TryParse(model.Longitude, out longitude);
            #endregion
            string message;
            CheckInConfig checkInConfig;
            List<CheckIn> listCheckIns;
            dynamic msg = checkInCheck(factory, memberShip, longitude, latitude, out message, out checkInConfig, out listCheckIns);
            // A null result means the location or attendance check failed, and the out message
            // carries the reason to the client.
            if (msg == null) return ToJson(false, message);
            var checkType = model.Status;
            //验证通过
            var nowDateTime = DateTime.Now;
            var nowDate = nowDateTime.Date;
            //签到
            if (checkType == "签到")//签到
            {
                if (!msg.canCheckIn) return ToJson(false, (string)msg.checkInTip);
                //指定在某个时间之前签到
                var checkSignTime = DateTime.Compare(nowDateTime, nowDateTime.Date.AddHours(checkInConfig.SignEndHour).AddMinutes(checkInConfig.SignEndMinute)) <= 0;
                model.AddTime = nowDateTime;//签到时间
                // Sign-in is "正常" when now is at or before today plus SignEndHour:SignEndMinute.
                // For example, with 9:00, signing in at 9:00 is normal and at 9:01 is "迟到".
                model.Status = checkSignTime ? "正常" : "迟到";
            }
            else if (checkType == "签退") //签退
            {
                if (!msg.canCheckOut) return ToJson(false, (string)msg.checkOutTip);
                //指定在某个时间之后签退
                var checkSignTime = DateTime.Compare(nowDateTime, nowDateTime.Date.AddHours(checkInConfig.LeaveHour).AddMinutes(checkInConfig.LeaveMinute)) >= 0;
                model.AddTime = nowDateTime;//签退时间
                // Sign-out is normal at or after LeaveHour:LeaveMinute. With 18:00, signing out at
                // 17:59 gives "早退".
                model.Status = checkSignTime ? "正常" : "早退";
                model.IsCheckOut = true;
            }
            else
            {
                // Any other Status value is rejected, and the value itself is returned as the
                // message.
                return ToJson(false, "" + checkType);
            }
            model.IsDeleted = false;
            model.SubmitterName = memberShip.Current.FullName;
            model.Remark = null;
            model.AddBy = memberShip.Current;
            factory.Repository.Save(model);
            // The new record's Id is returned once the changes are submitted.
            factory.Repository.SubmitChange();
            return ToJson(true, checkType + "", "", new { model.Id });
        }
        #endregion
    }
}
