/*
 * Decides whether the signed-in member may check in or check out right now at a given position.
 * checkInCheck first runs an authorization check. It then picks today's attendance config whose
 * valid window contains the current minute and tests the position against the areas linked to that
 * config. Finally it loads the member's records inside the window to derive the two flags and
 * their tips. Each early exit returns null and sets msg, which is empty when authorization fails.
 * On success it returns an anonymous object and also passes the chosen config and record list back
 * through out parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using FluentValidation;
using MELVABEX.Utility;
using MELVABEX.Utils;
using System.Linq.Expressions;
using Brivenex.QDF.IDAL;
using System.Runtime.CompilerServices;

namespace MELVABEX.Controllers
{
    public partial class HRController : BaseController
    {
        /// <summary>
        /// config and checkInList stay null on every early exit before they are assigned, so
        /// callers should check the return value before using them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Object checkInCheck(ICBCRMQueryFactory factory, MemberShip memberShip, double lng, double lat, out string msg, out CheckInConfig config, out List<CheckIn> checkInList)
        {
            bool canCheckIn = false, canCheckOut = false;
            string checkInTip = "";
            string checkOutTip = "";
            bool isInRange = false;
            int nearest = 0;
            string rangeMsg = "";
            config = null;
            checkInList = null;
            if (!memberShip.HasAuthorize(6060312L, 0L, AuthCheckBehavior.Return))
            {
                msg = "";
                return null;
            }
            long uid = memberShip.Current.Id;
            DateTime now = DateTime.Now;
            DateTime today = now.Date;
            int minute = now.Hour * 60 + now.Minute;
            // DayOfWeek is numbered with Sunday as 0, so on Sunday this is "0". WeekDays is
            // matched by substring, not split into separate values.
            string w = ((int)now.DayOfWeek).ToString();
            var checkConfig = factory.Query<CheckInConfig>().Where(p => p.InRecycleBin == false && p.WeekDays.Contains(w)).ToList();
            // Times are compared as minutes since midnight. At 09:30, minute is 570, so a window
            // from 08:00 to 18:00 (480 to 1080) matches. If several configs match, the one with
            // the latest start hour wins.
            config = checkConfig.Where((c) => c.ValidStartHour * 60 + c.ValidStartMinute <= minute && c.ValidEndHour * 60 + c.ValidEndMinute >= minute).OrderByDescending((c) => c.ValidStartHour).FirstOrDefault();
            if (config == null)
            {
                msg = "今日暂无考勤,如果不属实,请联系考勤管理员";
                return null;
            }
            string configidStr = config.Id.ToString();
            // An area applies when AdapterConfig is false, or when its ConfigIds text contains
            // this config's id.
            var range = factory.Query<CheckInArea>().Where(p => p.InRecycleBin == false && (p.AdapterConfig == false || p.ConfigIds.Contains(configidStr))).ToList();
            // The location check runs only when both coordinates are positive; otherwise range is
            // not checked at all.
            if (lng > 0 && lat > 0)
            {
                foreach (var r in range)
                {
                    double areaLng, areaLat;
                    if (!double.TryParse(r.Longitude, out areaLng))
                        continue;
                    if (!double.TryParse(r.Latitude, out areaLat))
                        continue;
                    // Areas with coordinates that fail to parse are skipped. The first area whose
                    // radius covers the distance ends the loop as in range.
                    int distance = getDistance(lng, lat, areaLng, areaLat);
                    if (distance <= r.Radius)
                    {
                        isInRange = true;
                        break;
                    }
                    // nearest holds 0 until the first out-of-range area is measured, and after
                    // that the smallest distance seen so far.
                    if (nearest != 0 && distance >= nearest)
                        continue;
                    nearest = distance;
                    rangeMsg = string.Format("不在有效签到地点范围,如果不属实,请联系考勤管理员", r.Postion, r.Radius, nearest);
                }
                if (!isInRange)
                {
                    msg = rangeMsg;
                    return null;
                }
            }
            DateTime validStart = today.AddHours(config.ValidStartHour).AddMinutes(config.ValidStartMinute);
            DateTime validEnd = today.AddHours(config.ValidEndHour).AddMinutes(config.ValidEndMinute);
            DateTime workStart = today.AddHours(config.WorkStartHour).AddMinutes(config.WorkStartMinute);
            DateTime workEnd = today.AddHours(config.WorkEndHour).AddMinutes(config.WorkEndMinute);
            string timeFormat = "";
            if (now < validStart)
            {
                msg = string.Format("{0}", validStart.ToString(timeFormat));
                return null;
            }
            if (now > validEnd)
            {
                msg = string.Format("{0}", validEnd.ToString(timeFormat));
                return null;
            }
            checkInList = factory.Query<CheckIn>().Where(p => p.AddBy.Id == uid && p.InRecycleBin == false && p.AddTime >= validStart && p.AddTime <= validEnd).ToList();
            canCheckIn = true;
            canCheckOut = true;
            checkInTip = "";
            checkOutTip = "";
            // An open record, meaning one not yet checked out, blocks a new check-in. With no open
            // record, check-in closes once workEnd has passed.
            if (checkInList.Exists((ci) => !ci.IsCheckOut))
            {
                canCheckIn = false;
                checkInTip = "";
            }
            else if (now > workEnd)
            {
                canCheckIn = false;
                checkInTip = string.Format("{0}", workEnd.ToString(timeFormat));
            }
            else
            {
                checkInTip = getTStr((workStart - now), "小时分钟");
            }
            if (!checkInList.Exists((ci) => !ci.IsCheckOut))
            {
                canCheckOut = false;
                checkOutTip = "";
            }
            else if (checkInList.Exists((ci) => ci.IsCheckOut))
            {
                canCheckOut = false;
                checkOutTip = "";
            }
            else if (now < workStart)
            {
                canCheckOut = false;
                checkOutTip = string.Format("{0}", workStart.ToString(timeFormat));
            }
            else
            {
                checkOutTip = getTStr((workEnd - now), "小时分钟");
            }
            msg = "";
            return new
            {
                canCheckIn,
                canCheckOut,
                checkInTip,
                checkOutTip,
            };
        }
    }
}
