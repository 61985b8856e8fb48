/*
 * Provides helpers for the office controller's car-apply records. One hooks the serialization
 * events of a SysActionResult: it adds a CanAudit flag to each CarApply and reduces the Car and
 * user properties to small JSON objects. The other two move a CarApply and its Car through numeric
 * states and save each one through the factory's repository. Approval sets both to state 2. Return
 * only acts on state 3: it sets the apply to 5 and clears the car's assignment.
 */
using System;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Utils;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using NHibernate.Criterion;
using Brivenex.QDF.LinqToHqlProvider;
using NPOI.XSSF.UserModel;
using NPOI.HSSF.UserModel;
using NPOI.SS.Util;
using NPOI.SS.UserModel;
using NPOI.HPSF;
using NPOI.DDF;
using NPOI.HSSF.Util;
using Common.Logging;
using Brivenex.QDF.IDAL;
using NPOI.XSSF.UserModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ionic.Zip;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 车辆登记
    /// </summary>
    public partial class OfficeController : BaseController
    {

        #region 勤务需求相关
        /// <summary>
        /// 解析勤务需求实体对象
        /// </summary>
        private void ParseCarApplyEntity(SysActionResult ret, MELVABEX.Utils.MemberShip user)
        {
            // Only subscribes handlers; nothing is parsed here, so this must run before ret
            // serializes its entities.
            ret.OnParseEntity += (sender, args) =>
            {
                if (args.Entity is MELVABEX.Models.Entity.CarApply)
                {
                    // The user is captured by the closure, so the flag is evaluated each time a
                    // CarApply is parsed.
                    args.JObject.Add("CanAudit", user.HasAuthorize(0, 0, AuthCheckBehavior.Return));
                }
            };
            // Handled is set even when the value is null or not of the expected type, and in that
            // case nothing is added for that property here.
            ret.OnParseProp += (sender, args) =>
            {
                // Reused by every branch, but each branch assigns a fresh object before filling
                // it.
                JObject jtmp = null;
                if (args.PropName.Equals("Car"))
                {
                    var car = args.Val as MELVABEX.Models.Entity.Car;
                    if (car != null)
                    {
                        jtmp = new JObject();
                        jtmp.Add("CarNo", car.CarNo);
                        jtmp.Add("Id", car.Id);
                        jtmp.Add("Driver", car.Driver);
                        jtmp.Add("DriverMobile", car.DriverMobile);
                        jtmp.Add("Brand", car.Brand);
                        jtmp.Add("Model", car.Model);
                        // Added under the original property name, so the client still reads it as
                        // Car.
                        args.JObject.Add(args.PropName, jtmp);
                    }

                    args.Handled = true;
                }
                if (args.PropName.Equals("User"))
                {
                    var user1 = args.Val as MELVABEX.Models.Entity.User;
                    if (user1 != null)
                    {
                        jtmp = new JObject();
                        jtmp.Add("FullName", user1.FullName);
                        jtmp.Add("Id", user1.Id);
                        args.JObject.Add(args.PropName, jtmp);
                    }

                    args.Handled = true;
                }
                // AuditUser and CreateUser get the same two-field shape as User.
                if (args.PropName.Equals("AuditUser"))
                {
                    var user2 = args.Val as MELVABEX.Models.Entity.User;
                    if (user2 != null)
                    {
                        jtmp = new JObject();
                        jtmp.Add("FullName", user2.FullName);
                        jtmp.Add("Id", user2.Id);
                        args.JObject.Add(args.PropName, jtmp);
                    }

                    args.Handled = true;
                }
                if (args.PropName.Equals("CreateUser"))
                {
                    var user3 = args.Val as MELVABEX.Models.Entity.User;
                    if (user3 != null)
                    {
                        jtmp = new JObject();
                        jtmp.Add("FullName", user3.FullName);
                        jtmp.Add("Id", user3.Id);
                        args.JObject.Add(args.PropName, jtmp);
                    }

                    args.Handled = true;
                }
            };
        }

        /// <summary>
        /// 审核通过勤务需求及其车辆
        /// </summary>
        private void ApproveCarApply(ICBCRMQueryFactory factory, MELVABEX.Models.Entity.CarApply m)
        {
            // The repository is attached before Update so the save goes through this factory's
            // repository.
            m.Repository = factory.Repository;
            // The current state is not checked, so any apply is set to 2.
            m.State = 2;
            m.Update();
            // The car is saved in a separate Update after the apply.
            var car = m.Car;
            if (car != null)
            {
                car.Repository = factory.Repository;
                car.State = 2;
                car.Update();
            }
        }

        /// <summary>
        /// 结束勤务需求并释放车辆
        /// </summary>
        private void ReturnCarApply(ICBCRMQueryFactory factory, MELVABEX.Models.Entity.CarApply m)
        {
            // Guard: for example, an apply in state 2 returns here, and neither it nor its car is
            // changed.
            if (m.State != 3)
            {
                return;
            }
            m.Repository = factory.Repository;
            m.State = 5;
            m.Update();
            var car = m.Car;
            if (car != null)
            {
                car.Repository = factory.Repository;
                // Clears every assignment field so the car carries no trace of the finished apply.
                car.Destination = "";
                car.CurrentUser = null;
                car.BeginTime = null;
                car.EndTime = null;
                car.AppointPerson = null;
                car.AppointTime = null;
                car.State = 0;
                // CarState is only reset when it is 1; any other value is kept.
                if (car.CarState == 1)
                {
                    car.CarState = 0;
                }
                car.Update();
            }
        }
        #endregion
    }
}
