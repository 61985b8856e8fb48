/*
 * Cancels a car application in state 3 by moving it to state 4 and clearing the booked car's
 * assignment, and shapes the JSON output for insurance records. The JSON helper hooks two handlers
 * onto a SysActionResult: one adds M_1 and M_2 permission flags for each entity, the other reduces
 * UseBy and Car to small id-plus-label objects.
 */
using System;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 行政总务
    /// </summary>
    public partial class OfficeController : BaseController
    {
        /// <summary>
        /// 撤消车辆申请，并释放申请的车辆
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="m"></param>
        private static void CacheOrNot(ICBCRMQueryFactory factory, CarApply m)
        {
            // Any other state leaves both the application and its car untouched, so a second call
            // on the same application, now in state 4, does nothing.
            if (m.State != 3)
            {
                return;
            }
            // The factory's repository is set on each entity before its Update call.
            m.Repository = factory.Repository;
            m.State = 4;
            m.Update();

            var car = m.Car;
            if (car == null)
            {
                return;
            }
            car.Repository = factory.Repository;
            car.Reason = "";
            car.CurrentUser = null;
            car.BeginTime = null;
            car.EndTime = null;
            car.AppointPerson = null;
            car.AppointTime = null;
            car.State = 0;
            // Only CarState 1 is reset to 0; any other CarState value is kept as it is.
            if (car.CarState == 1)
            {
                car.CarState = 0;
            }
            car.Update();
        }

        /// <summary>
        /// 保险记录列表：输出权限标记和关联属性
        /// </summary>
        /// <param name="user"></param>
        /// <param name="ret"></param>
        private static void CarInsureJsonAction(MemberShip user, SysActionResult ret)
        {
            // The handlers are attached to ret, so this must run before ret produces its JSON.
            ret.OnParseEntity += new EventHandler<ParseEntityEventArgs>((sender, args) =>
            {
                var m = args.Entity as CarInsure;
                if (args.PropName == "Action")
                {
                    args.JObject.Add("M_2", user.HasAuthorize(0, 0, AuthCheckBehavior.Return));
                    // M_1 is only added when absent, so an earlier value for the same object is
                    // kept at this step.
                    if (args.JObject["M_1"] == null) args.JObject.Add("M_1", user.HasAuthorize(0, 0, AuthCheckBehavior.Return));
                }
                // M_1 may already have been added for the Action property; the record's own right
                // replaces it here.
                if (args.PropName == "AddBy" && m != null)
                {
                    args.JObject["M_1"] = user.HasAuthorize(0, m.AddBy.Id, AuthCheckBehavior.Return);
                }
            });
            ret.OnParseProp += new EventHandler<ParsePropEventArgs>(CarInsureParseProp);
        }

        /// <summary>
        /// 用户和车辆属性只输出简要信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private static void CarInsureParseProp(object sender, ParsePropEventArgs args)
        {
            if (args.PropName.Equals("UseBy"))
            {
                var user = args.Val as User;
                if (user != null)
                {
                    JObject jo = new JObject();
                    jo.Add("FullName", user.FullName);
                    jo.Add("Id", user.Id);
                    args.JObject.Add(args.PropName, jo);
                }
                // Handled is set even when the value is not a User, so nothing is written for this
                // property here.
                args.Handled = true;
            }
            if (args.PropName.Equals("Car"))
            {
                var car = args.Val as Car;
                if (car != null)
                {
                    JObject jo = new JObject();
                    jo.Add("CarNo", car.CarNo);
                    jo.Add("Id", car.Id);
                    args.JObject.Add(args.PropName, jo);
                }
                // As with UseBy, only CarNo and Id are kept for a car.
                args.Handled = true;
            }
        }
    }
}
