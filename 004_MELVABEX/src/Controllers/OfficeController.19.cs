using MELVABEX.Models.BLL;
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
        [SysLogFilter("查看用车申请列表", LogLevel.Detail)]
        public ActionResult CarApply(MemberShip user, ICBCRMQueryFactory factory, string carNo, long? carid, int? state, DateTime? beginTime, DateTime? endTime, int page = 1, int limit = WebUtil.PageSize)
        {
            if (!user.HasAuthorize()) return ToJson(false, DefinedMessage.NotAuthMessage, BllConst.FailStatus);
            var query = factory.Create<CarApply>(true, new DataAuthAdapterMetaData(0, "DATA_AUTH_FIELD", ""));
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
                query = query.Where(d => d.BeginTime >= beginTime);
            }
            if (endTime.HasValue)
            {
                query = query.Where(d => d.EndTime <= endTime);
            }
            var result = query.OrderByDescending(d => d.Id).ToPagers(page, limit);
            return ToJson(true, "", BllConst.FailStatus, result,
                d =>
                {
                    d.ApplyAuthor = d.Apply.AgencyName();
                    d.backCarApplyName = d.backCarApply.AgencyName();
                });
        }
        /// <summary>
        /// 新增用车申请
        /// </summary>
        /// <param name="user"></param>
        /// <param name="factory"></param>
        /// <param name="model"></param>
        [HttpPost]
        [SysLogFilter("新增用车申请", LogLevel.Detail)]
        public ActionResult CarApplyAdd(MemberShip user, ICBCRMQueryFactory factory, CarApply model)
        {
            if (!user.HasAuthorize()) return ToJson(false, DefinedMessage.NotAuthMessage, BllConst.FailStatus);
            model.State = 0;
            model.backCarApply = null;
            if (model.Car != null)
            {
                var car = (Car)model.Car;
                car.StateModifyTime = factory.Now;
                car.Destination = model.Destination;
                car.Apply = model.Apply;
                car.BeginTime = model.BeginTime;
                car.EndTime = model.EndTime;
                car.AppointPerson = null;
                car.AppointTime = null;
                car.State = 1;
                car.Save();
            }
            return ToJson(true, DefinedMessage.SaveSuccessMessage1, BllConst.FailStatus, new { id = model.Id, AddTime = model.AddTime });
        }

        /// <summary>
        /// 查看派车管理
        /// </summary>
        /// <param name="user"></param>
        /// <param name="factory"></param>
        [SysLogFilter("查看派车管理", LogLevel.Detail)]
        public ActionResult CarAppoint(MemberShip user, ICBCRMQueryFactory factory,int? state, int page = 1, int limit = WebUtil.PageSize)
        {
            if (!user.HasAuthorize()) return ToJson(false, DefinedMessage.NotAuthMessage, BllConst.FailStatus);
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
        [SysLogFilter("查看单车派车列表", LogLevel.Detail)]
        public ActionResult CarAppointList(MemberShip user, ICBCRMQueryFactory factory, long carid,DateTime? useTime, int page = 1, int limit = 50)
        {
            if (!user.HasAuthorize()) return ToJson(false, DefinedMessage.NotAuthMessage, BllConst.FailStatus);
            //状态： 等待执行任务
            int state = 3;
            if (!useTime.HasValue)
            {
                useTime = DateTime.Now.Date;
            }
            DateTime? beginTime = useTime.Value.Date;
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
        [SysLogFilter("派车", LogLevel.Detail)]
        public ActionResult CarAppointAdd(MemberShip user, ICBCRMQueryFactory factory, CarApply model, long id)
        {
            #region 检查有效性
            if (!user.HasAuthorize()) return ToJson(false, DefinedMessage.NotAuthMessage, BllConst.FailStatus);
            if (model.Car == null) return ToJson(false, DefinedMessage.CarApply1, BllConst.FailStatus);
            if (model.State != 2) return ToJson(false, DefinedMessage.CarApply2, BllConst.FailStatus);
            #endregion
            model.AppointPerson = user.SessionUser;
            model.AppointTime = DateTime.Now;
            model.State = 3;//允许派车，假如接受派车，则可以出发
            model.Save();
            if (model.Car != null)
            {
                var car = (Car)model.Car;
                car.StateModifyTime = factory.Now;
                car.Apply = model.Apply;
                car.BeginTime = model.BeginTime;
                car.EndTime = model.EndTime;
                car.AppointPerson = model.AppointPerson;
                car.AppointTime = model.AppointTime;
                car.State = 3;
                car.Save();
            }
            return ToJson(true, DefinedMessage.DispatchSuccess, BllConst.FailStatus);
        }

        #endregion

        #region 车辆
        /// <summary>
        /// 车辆使用情况
        /// </summary>
        /// <param name="user"></param>
        /// <param name="factory"></param>
        [SysLogFilter("查看车辆使用信息", LogLevel.Detail)]
        public ActionResult CarUsesInfo(MemberShip user, ICBCRMQueryFactory factory, string carNo, DateTime? useTime)
        {
            if (!user.HasAuthorize()) return ToJson(false, DefinedMessage.NotAuthMessage, BllConst.FailStatus);
            var query = factory.Create<Car>();
            //车牌号
            if (carNo != null && carNo != "")
            {
                query = query.Where(d => d.CarNo.Contains(carNo));
            }
            var result = query.Where(d => d.CarState == 0).OrderBy(d => d.Id).ToList();
            return ToJson(true, "", BllConst.FailStatus, result,
                d =>
                {
                    if (d.CarState == 0)
                    {
                        //检查是否被占用
                        var car = factory.FindSilent<Car>(d.Id);
                        var status = car.GetCarStatus(useTime);
                        if (car.CarState == 0 && status != 0) d.CarState = 2;
                        d.Now = status;
                        if (status != 0)
                        {
                            d.useNow = status == 1 ? "已占用" : "正在使用";
                        }
                        else
                        {
                            d.useNow = "";
                        }
                    }
                    else
                    {
                        d.useNow = d.CarState == 0 ? "未使用" : "不可使用";
                    }
                });
        }
        #endregion
    }
}
