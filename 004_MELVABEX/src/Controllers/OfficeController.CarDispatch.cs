/*
 * Lists, creates and dispatches car applications and reports which cars are busy. CarApply is the
 * one filtered, paged query, and CarAppoint and CarAppointList only fix some of its arguments, so
 * changing its filters changes all three lists. Creating and dispatching both save the application
 * first, then load the referenced car by id and copy the application's times, purpose and
 * appointment data onto it. An application is saved with state 0, must be in state 2 to be
 * dispatched, and then becomes state 3. Every action returns a not-authorised response first when
 * the user lacks authorisation.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using System;
using System.Linq.Expressions;
using System.Web.Mvc;
using System.Linq;
using Brivenex.QDF.LinqToHqlProvider;

namespace MELVABEX.Controllers
{
    public partial class OfficeController : BaseController
    {
        #region 用车申请
        /// <summary>
        /// 用车申请列表
        /// </summary>
        /// <param name="user"></param>
        /// <param name="factory"></param>
        /// <param name="carNo">车牌号</param>
        /// <param name="state">状态</param>
        /// <param name="page"></param>
        /// <param name="limit"></param>
        [SysLogFilter("查看用车申请列表")]
        public ActionResult CarApply(MemberShip user, ICBCRMQueryFactory factory, string carNo, long? carid, int? state, DateTime? beginTime, DateTime? endTime, int page = 1, int limit = 20)
        {
            if (!user.HasAuthorize()) return ToJson(false, MELVABEX.Models.Exceptions.MELVABEXErrorCode.NotAuthoriseMsg, "");
            var query = factory.Create<CarApply>(true, new DataAuthAdapterMetaData(0, "DATA_AUTH_FIELD", ""));
            // Each filter applies only when its argument is given, and the filters combine with
            // AND.
            if (carid.HasValue)
            {
                query = query.Where(d => d.Car.Id == carid);
            }
            if (!string.IsNullOrEmpty(carNo))
            {
                query = query.Where(d => d.Car.CarNo.Contains(carNo));
            }
            if (state.HasValue)
            {
                query = query.Where(d => d.State == state);
            }
            //时间维度
            if (beginTime.HasValue)
            {
                // Together with the end filter, this keeps only applications whose whole span lies
                // inside the range, not ones that merely overlap it.
                query = query.Where(d => d.BeginTime >= beginTime);
            }
            if (endTime.HasValue)
            {
                query = query.Where(d => d.EndTime <= endTime);
            }
            // Newest applications come first by Id, and page and limit go to ToPagers.
            var result = query.OrderByDescending(d => d.Id).ToPagers(page, limit);
            return ToJson(true, "", "", result, ret => { ParseCarApplyEntity(ret, user); ParseAddByAction(ret); });
        }
        /// <summary>
        /// 新增用车申请
        /// </summary>
        /// <param name="user"></param>
        /// <param name="factory"></param>
        /// <param name="model"></param>
        [HttpPost]
        [SysLogFilter("新增用车申请")]
        public ActionResult CarApplyAdd(MemberShip user, ICBCRMQueryFactory factory, CarApply model)
        {
            if (!user.HasAuthorize()) return ToJson(false, MELVABEX.Models.Exceptions.MELVABEXErrorCode.NotAuthoriseMsg, "");
            // A new application always starts at state 0, whatever state the client posted, and
            // any posted backCarApply is dropped.
            model.State = 0;
            model.backCarApply = null;
            // The application is stored before the car is loaded, so it stays saved even if the
            // car update does not complete.
            model.Save();
            if (model.Car != null)
            {
                // The bound car carries only its id: the stored car is loaded and changed.
                var car = factory.Create<Car>().First(c => c.Id == model.Car.Id);
                car.Repository = factory.NRepository;
                car.StateModifyTime = DateTime.Now;
                car.Destination = model.Destination;
                car.Apply = model.Apply;
                car.BeginTime = model.BeginTime;
                car.EndTime = model.EndTime;
                // A new application has not been dispatched, so earlier appointment data is
                // cleared from the car and the car is set to state 1.
                car.AppointPerson = null;
                car.AppointTime = null;
                car.State = 1;
                car.Save();
            }
            // Returns the saved application's id and AddTime.
            return ToJson(true, "保存成功", "", new { id = model.Id, AddTime = model.AddTime });
        }

        /// <summary>
        /// 查看派车管理
        /// </summary>
        /// <param name="user"></param>
        /// <param name="factory"></param>
        [SysLogFilter("查看派车管理")]
        public ActionResult CarAppoint(MemberShip user, ICBCRMQueryFactory factory,int? state, int page = 1, int limit = 20)
        {
            if (!user.HasAuthorize()) return ToJson(false, MELVABEX.Models.Exceptions.MELVABEXErrorCode.NotAuthoriseMsg, "");
            // Reuses the application list with only the state filter, and passes paging through
            // unchanged.
            return CarApply(user, factory, null,null, state, null, null, page, limit);
        }

        /// <summary>
        /// 查看单车派车列表
        /// </summary>
        /// <param name="user"></param>
        /// <param name="factory"></param>
        /// <param name="carid"></param>
        /// <param name="useTime">使用时间</param>
        /// <param name="page"></param>
        /// <param name="limit"></param>
        [SysLogFilter("查看单车派车列表")]
        public ActionResult CarAppointList(MemberShip user, ICBCRMQueryFactory factory, long carid,DateTime? useTime, int page = 1, int limit = 50)
        {
            if (!user.HasAuthorize()) return ToJson(false, MELVABEX.Models.Exceptions.MELVABEXErrorCode.NotAuthoriseMsg, "");
            //状态： 等待执行任务
            int state = 3;
            if (!useTime.HasValue)
            {
                // Without a date, today's schedule is shown.
                useTime = DateTime.Now.Date;
            }
            DateTime? beginTime = useTime.Value.Date;
            // The window is one whole calendar day, e.g. a useTime of 14:30 on some day gives
            // 00:00:00.000 to 23:59:59.999 of that day, so only applications that start and end
            // within that day are listed.
            DateTime? endTime = beginTime.Value.AddDays(1).AddMilliseconds(-1);
            return CarApply(user, factory, null,carid, state, beginTime, endTime, page, limit);
        }

        /// <summary>
        /// 派车
        /// </summary>
        /// <param name="user"></param>
        /// <param name="factory"></param>
        /// <param name="model"></param>
        [HttpPost]
        [SysLogFilter("派车")]
        public ActionResult CarAppointAdd(MemberShip user, ICBCRMQueryFactory factory, CarApply model, long id)
        {
            #region 检查有效性
            if (!user.HasAuthorize()) return ToJson(false, MELVABEX.Models.Exceptions.MELVABEXErrorCode.NotAuthoriseMsg, "");
            // Both checks read the posted model, so dispatch needs a car and state 2.
            if (model.Car == null) return ToJson(false, "请选择车辆", "");
            if (model.State != 2) return ToJson(false, "申请尚未审批", "");
            #endregion
            // The dispatcher and dispatch time are recorded on the application and then copied
            // onto the car.
            model.AppointPerson = user.Current;
            model.AppointTime = DateTime.Now;
            model.State = 3;//允许派车，假如接受派车，则可以出发
            model.Save();
            if (model.Car != null)
            {
                // The bound car carries only its id: the stored car is loaded and changed.
                var car = factory.Create<Car>().First(c => c.Id == model.Car.Id);
                car.Repository = factory.NRepository;
                car.StateModifyTime = DateTime.Now;
                car.Apply = model.Apply;
                car.BeginTime = model.BeginTime;
                car.EndTime = model.EndTime;
                car.AppointPerson = model.AppointPerson;
                car.AppointTime = model.AppointTime;
                // The car takes the same state 3 as its application.
                car.State = 3;
                car.Save();
            }
            return ToJson(true, "派车成功", "");
        }

        #endregion

        #region 车辆
        /// <summary>
        /// 车辆使用情况
        /// </summary>
        /// <param name="user"></param>
        /// <param name="factory"></param>
        [SysLogFilter("查看车辆使用信息")]
        public ActionResult CarUsesInfo(MemberShip user, ICBCRMQueryFactory factory, string carNo, DateTime? useTime)
        {
            if (!user.HasAuthorize()) return ToJson(false, MELVABEX.Models.Exceptions.MELVABEXErrorCode.NotAuthoriseMsg, "");
            var query = factory.Create<Car>();
            //车牌号
            if (carNo != null && carNo != "")
            {
                query = query.Where(d => d.CarNo.Contains(carNo));
            }
            // Only cars with CarState 0 are listed; ToList materialises them so that GetCarStatus
            // runs in memory for each car.
            var result = query.Where(d => d.CarState == 0).OrderBy(d => d.Id).ToList();
            //检查是否被占用
            var data = result.Select(car =>
                {
                    var status = car.GetCarStatus(useTime);
                    // The query has already kept only cars with CarState 0, so the reported
                    // CarState is 2 when the status is nonzero and 0 otherwise; e.g. status 1
                    // gives CarState 2 and the label "已占用", any other nonzero status gives "正在使用",
                    // and status 0 gives CarState 0 and an empty label.
                    return new
                    {
                        car.Id, car.CarNo, car.Brand, car.Model, car.Driver, car.DriverMobile,
                        CarState = car.CarState == 0 && status != 0 ? 2 : car.CarState,
                        Now = status,
                        useNow = status != 0 ? (status == 1 ? "已占用" : "正在使用") : ""
                    };
                }).ToList();
            return ToJson(true, "", "", data);
        }
        #endregion
    }
}
