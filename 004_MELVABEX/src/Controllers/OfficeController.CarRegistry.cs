/*
 * Serves the JSON endpoints for listing, adding, updating and picking cars. Each action first
 * calls user.HasAuthorize and, when that fails, returns a JSON failure without touching data.
 * CarAdd and CarUpdate both run validCar, then reject a plate number already held by another car
 * before saving. Every reply goes through ToJson with a success flag, message, title and optional
 * data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;


namespace MELVABEX.Controllers
{
    public partial class OfficeController : BaseController
    {
        /// <summary>
        /// 车辆列表
        /// </summary>
        /// <param name="user"></param>
        /// <param name="factory"></param>
        /// <param name="carState">为空时则所有状态都可</param>
        /// <returns></returns>
        public ActionResult CarList(MemberShip user, ICBCRMQueryFactory factory,int? carState,int? state)
        {
            if (!user.HasAuthorize(0, 0, AuthCheckBehavior.Return))
            {
                return ToJson(false, "你没权限使用此功能!", "删除失败", null, null);
            }
            var query = factory.Create<Car>(true,
                new DataAuthAdapterMetaData(0, "", ""));
            // A null carState or state skips that filter, so both null lists every car the query
            // returns, and both set must match both.
            if (carState.HasValue)
                query = query.Where(p => p.CarState == carState);
            if (state.HasValue)
                query = query.Where(p => p.State == state);
            query = query.OrderBy(p => p.Id);
            // Only Id and CarNo are projected, so the list carries no other car fields.
            var q = query.Select(p => new { p.Id, p.CarNo });
            return ToJson(true, "", "取得车辆数据成功", q, null);
        }

        /// <summary>
        /// 新增车辆
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("新增车辆档案")]
        public ActionResult CarAdd(MemberShip user, ICBCRMQueryFactory factory, [Bind(Prefix = "")] Car model)
        {
            if (!user.HasAuthorize(0, 0, AuthCheckBehavior.Return))
            {
                return ToJson(false, "你没权限使用此功能!", "删除失败", null, null);
            }
            
            // validCar signals success only with the exact string "SUCCESS"; any other value is
            // the error text shown to the user.
            var msg = validCar(factory,model);
            if (msg != "SUCCESS")
                 return ToJson(false, msg,"保存车辆信息失败", null, null);

            
            var query = factory.Create<Car>(false);
            // Any existing car with the same CarNo blocks the insert, whatever its state.
            var count = query.Where(p => p.CarNo == model.CarNo).Count();
            if(count>0)
                return ToJson(false, "已存在重复的车牌号", "保存车辆失败", null,null);

            
            // New cars start with CarState 0, the only value CarSelect returns, so they are
            // selectable at once.
            model.State = 0;
            model.CarState = 0;
            //防止ie 101 BUG
            if (model.BeginTime.HasValue && model.BeginTime.Value < new DateTime(1900, 1, 1))
                model.BeginTime = null;
            // EndTime gets the same rule as BeginTime: a posted 0001-01-01 becomes null.
            if (model.EndTime.HasValue && model.EndTime.Value < new DateTime(1900, 1, 1))
                model.EndTime = null;
            InitCreate(model, user);

            // Id and AddTime are read after InitCreate and sent back to the client.
            return ToJson(true, "保存车辆信息成功", "保存成功", new { Id = model.Id, AddTime = model.AddTime }, null);
        }

        /// <summary>
        /// 修改车辆
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="model"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("编辑车辆档案")]
        public ActionResult CarUpdate(MemberShip user, ICBCRMQueryFactory factory, [Bind(Prefix = "")] Car model, long id)
        {
            if (!user.HasAuthorize(0, 0, AuthCheckBehavior.Return))
            {
                return ToJson(false, "你没权限使用此功能!", "删除失败", null, null);
            }

            var msg = validCar(factory, model);
            if (msg != "SUCCESS")
                return ToJson(false, msg, "保存车辆信息失败", null, null);

            var query = factory.Create<Car>(false);
            // Excluding the edited Id lets a car keep its own plate; updating car 5 with its
            // unchanged CarNo counts 0.
            var count = query.Where(p => p.Id != id && p.CarNo == model.CarNo).Count();
            if (count > 0)
                return ToJson(false, "已存在重复的车牌号", "保存车辆失败", null, null);
            // Within this method, id is read only by the duplicate check above.
            model.Update();

            return ToJson(true, "已更新车辆信息", "保存成功", null, null);
        }


        /// <summary>
        /// A null model returns at once; only a null CarNo is rejected, so an empty string passes.
        /// </summary>
        private string validCar(ICBCRMQueryFactory factory, Car model)
        {
            var msg = "SUCCESS";
            var list = new List<string>();

            if (model == null)
                return "请输入车辆信息";

            if (model.CarNo == null)
                list.Add("请输入车牌号");

            // Messages are comma-joined; with a single message the result is that message alone.
            if (list.Count > 0)
                msg = string.Join(",", list);

            return msg;
        }

        /// <summary>
        /// 选择车辆 只取空闲的车辆
        /// </summary>
        /// <param name="user"></param>
        /// <param name="factory"></param>
        /// <returns></returns>
        [SysLogFilter("选择车辆", 0)]
        public ActionResult CarSelect(MemberShip user, ICBCRMQueryFactory factory,DateTime? useTime)
        {
            if (!user.HasAuthorize(0, 0, AuthCheckBehavior.Return))
            {
                return ToJson(false, "你没权限使用此功能!", "删除失败", null, null);
            }

            var query = factory.Create<Car>(false);
            query = query.Where(p => p.CarState == 0);


            var carsquery = query.OrderBy(p => p.Id);
            // Full Car entities are loaded here, unlike the Id and CarNo projection in CarList.
            var cars = carsquery.ToList();


            // The callback passed to ToJson has an empty body.
            return ToJson(true, "", "取得车辆数据成功", cars, p =>
            {
            });

        }
    }
}
