using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using NHibernate;
using Brivenex.QDF.Core.Collections;
using MELVABEX.Models;
using MELVABEX.Utils;
using Brivenex.QDF.LinqToHqlProvider;
using MELVABEX.Models.Entity;
using System.Web.Mvc;
using System.Linq.Expressions;
using System;
using Brivenex.QDF.IDAL;
using Brivenex.QDF.Core;
using System.IO;
using System.Transactions;
using Newtonsoft.Json;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;
using Spring.Context.Support;

namespace MELVABEX.Controllers {
	public partial class OfficeController : BaseController {

		/// <summary>
		/// 固定资产档案列表
		/// </summary>
		/// <param name="user"></param>
		/// <param name="factory"></param>
		/// <param name="assetsNo"></param>
		/// <param name="name"></param>
		/// <param name="precise"></param>
		/// <param name="bigtypeId"></param>
		/// <param name="typeId"></param>
		/// <param name="state"></param>
		/// <param name="billDate1"></param>
		/// <param name="billDate2"></param>
		/// <param name="page"></param>
		/// <param name="limit"></param>
		[SysLogFilter("查看固定资产财务")]
		public ActionResult FixedAssetsFinance(MemberShip user, ICBCRMQueryFactory factory, string assetsNo, string name, bool? precise, long? bigtypeId, long? typeId, int? state , DateTime? billDate1, DateTime? billDate2, int page = 1, int limit = 20) {
			// Without permission the request returns a JSON failure instead of throwing, so the
			// caller always gets a readable result.
			if (!user.HasAuthorize(0, 0, AuthCheckBehavior.Return)) {
				return ToJson(false, MELVABEX.Models.Exceptions.MELVABEXErrorCode.NotAuthoriseMsg, "");
			}

			// The finance list passes no location filter and no second state filter, but does pass
			// the bill date range, which the current-location list below leaves null.
			return FixedAssets(user, factory, assetsNo, name, null, precise, bigtypeId, typeId, state,null,  billDate1, billDate2, page, limit);
		}

		/// <summary>
		/// 固定资产当前流向
		/// </summary>
		/// <param name="user"></param>
		/// <param name="factory"></param>
		/// <param name="assetsNo"></param>
		/// <param name="name"></param>
		/// <param name="precise"></param>
		/// <param name="bigtypeId"></param>
		/// <param name="typeId"></param>
		/// <param name="state"></param>
		/// <param name="page"></param>
		/// <param name="limit"></param>
		[SysLogFilter("查看固定资产当前流向")]
		public ActionResult FixedAssetsFlowNow(MemberShip user, ICBCRMQueryFactory factory, string assetsNo, string name, bool? precise, long? bigtypeId, long? typeId, int? state , int page = 1, int limit = 20) {
			if (!user.HasAuthorize(0, 0, AuthCheckBehavior.Return)) {
				return ToJson(false, MELVABEX.Models.Exceptions.MELVABEXErrorCode.NotAuthoriseMsg, "");
			}

			// Same shared query as the finance list, with every date bound left null so all bill
			// dates are included.
			return FixedAssets(user, factory, assetsNo, name, null, precise, bigtypeId, typeId, state, null, null, null, page, limit);
		}

		/// <summary>
		/// 固定资产设置入口
		/// </summary>
		public ActionResult FixedAssetsSet() {
			return ToJson(true, "", "");
		}

		/// <summary>
		/// 保存折旧方案
		/// </summary>
		/// <param name="user"></param>
		/// <param name="factory"></param>
		/// <param name="model"></param>
		/// <param name="id"></param>
		[SysLogFilter("保存折旧方案")]
		public ActionResult FixedAssetsDepConfigSave(MemberShip user, ICBCRMQueryFactory factory, FixedAssetsDepConfig model,  long id) {
			//权限检查
			if (!user.HasAuthorize(0, 0, AuthCheckBehavior.Return))
				return ToJson(false, "没有权限", "");

			//设定默认数据
			model.AddBy = user.Current;
			// AddBy and AddTime are overwritten on every save, including updates, so they record
			// the last editor rather than the creator.
			model.AddTime = DateTime.Now;

			//保存数据
			if (id == 0)
				model.Save();
			else
				model.Update();

			return ToJson(true, "保存数据成功", "");
		}

		/// <summary>
		/// 获取折旧方案
		/// </summary>
		/// <param name="user"></param>
		/// <param name="factory"></param>
		[AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
		public ActionResult FixedAssetsDepConfigGet(MemberShip user, ICBCRMQueryFactory factory) {
			//权限检查
			if (!user.HasAuthorize(0, 0, AuthCheckBehavior.Return))
				return ToJson(false, "没有权限", "");

			//查详情
			var model = factory.Create<FixedAssetsDepConfig>().FirstOrDefault();

			//查数据
			return ToJson(true, "", "", new { model }, c => {
				// Only one depreciation plan is read, the first row returned, so the screen
				// assumes a single plan record.
				c.Visible<FixedAssetsDepConfig>(p => p.Code, p => p.Name, p => p.Year, p => p.Month, p => p.Remark, p => p.RowVersion);
			});
		}

		/// <summary>
		/// 获取固定资产类别
		/// </summary>
		/// <param name="factory"></param>
		/// <param name="user"></param>
		[AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
		public ActionResult FixedAssetsType(ICBCRMQueryFactory factory, MemberShip user) {
			var list = factory.Create<FixedAssetsType>().ToList();

			//查数据
			return ToJson(true, "", "",  list, c => {
				// Parent and its Name and Id are exposed so the client can show the category tree;
				// categories are returned without authorisation or filtering.
				c.Visible<FixedAssetsType>(p => p.Code, p => p.Name, p => p.No, p => p.Parent.Name, p => p.Parent.Id, p => p.ParentId, p => p.Parent, p => p.Remark);
			});
		}

		/// <summary>
		/// 新增固定资产类别
		/// </summary>
		/// <param name="factory"></param>
		/// <param name="user"></param>
		/// <param name="model"></param>
		[SysLogFilter("新增固定资产类别")]
		[HttpPost]
		public ActionResult FixedAssetsTypeAdd(ICBCRMQueryFactory factory, MemberShip user, FixedAssetsType model) {
			if (!user.HasAuthorize(0, 0, AuthCheckBehavior.Return))
				return ToJson(false, "没有权限", "");

			// An empty or missing name is rejected before saving; other fields are saved as bound.
			if (model.Name == null || model.Name == "")
				return ToJson(false, "请填写完整的参数", "");

			model.Save();

			return ToJson(true, "新增资产类别成功", "");
		}

		/// <summary>
		/// 编辑固定资产类别
		/// </summary>
		/// <param name="factory"></param>
		/// <param name="user"></param>
		/// <param name="model"></param>
		/// <param name="id"></param>
		/// <param name="ParentId"></param>
		[SysLogFilter("编辑固定资产类别")]
		[HttpPost]
		public ActionResult FixedAssetsTypeUpdate(ICBCRMQueryFactory factory, MemberShip user, FixedAssetsType model,  long id, long? ParentId) {
			//权限判定
			if (!user.HasAuthorize(0, 0, AuthCheckBehavior.Return))
				return ToJson(false, "没有权限", "");

			if (model.Name == null || model.Name == "")
				return ToJson(false, "请填写完整的参数", "");

			// An edit clears the parent when ParentId is absent; when present, only the Id of the
			// bound Parent object is set, so model.Parent must already be non-null from binding or
			// this line throws.
			if (ParentId != null)
				model.Parent.Id = (long)ParentId;
			else
				model.Parent = null;

			model.Update();

			return ToJson(true, "编辑资产类别成功", "");
		}

		/// <summary>
		/// 查看资产领用申请单
		/// </summary>
		/// <param name="user"></param>
		/// <param name="factory"></param>
		/// <param name="billNo"></param>
		/// <param name="limit"></param>
		[SysLogFilter("查看资产领用申请单")]
		[HttpPost]
		public ActionResult FixedAssetsUsesView(MemberShip user, ICBCRMQueryFactory factory, string billNo, int limit = 500) {
			// Looks up one bill by number, so it always reads page 1 with a large default page
			// size of 500 rather than paging.
			return FixedAssetsUses(user, factory, billNo, null, null, null, null, null, null, null, null, null, 1, limit);
		}

		/// <summary>
		/// 查看资产归还单
		/// </summary>
		/// <param name="user"></param>
		/// <param name="factory"></param>
		/// <param name="billNo"></param>
		/// <param name="limit"></param>
		[SysLogFilter("查看资产归还单")]
		[HttpPost]
		public ActionResult FixedAssetsReturnView(MemberShip user, ICBCRMQueryFactory factory, string billNo, int limit = 500) {
			// Same single-bill lookup as the use slip: page 1, up to 500 rows.
			return FixedAssetsReturn(user, factory, billNo, null, null, null, null, null, null, null, null, null, 1, limit);
		}

		/// <summary>
		/// 查看报修确认列表
		/// </summary>
		/// <param name="user"></param>
		/// <param name="factory"></param>
		/// <param name="billNo"></param>
		/// <param name="name"></param>
		/// <param name="assetsNo"></param>
		/// <param name="addBy"></param>
		/// <param name="addByGroup"></param>
		/// <param name="typeId"></param>
		/// <param name="bigtypeId"></param>
		/// <param name="addTime1"></param>
		/// <param name="addTime2"></param>
		/// <param name="page"></param>
		/// <param name="limit"></param>
		[SysLogFilter("查看资产报修确认列表")]
		public ActionResult FixedAssetsRepairsConfirm(MemberShip user, ICBCRMQueryFactory factory, string billNo, string name

			  , string assetsNo, string addBy, string addByGroup, long? typeId, long? bigtypeId, DateTime? addTime1, DateTime? addTime2, int page = 1, int limit = 20) {

			// The confirmation list is the repair list fixed to state 0, so only bills in that
			// state appear.
			return FixedAssetsRepairs(user, factory, billNo, name, assetsNo, addBy, addByGroup, typeId, bigtypeId, 0, addTime1, addTime2, page, limit);
		}

		/// <summary>
		/// 查看资产报修单
		/// </summary>
		/// <param name="user"></param>
		/// <param name="factory"></param>
		/// <param name="billNo"></param>
		/// <param name="limit"></param>
		[SysLogFilter("查看资产报修单")]
		[HttpPost]
		public ActionResult FixedAssetsRepairsView(MemberShip user, ICBCRMQueryFactory factory, string billNo, int limit = 500) {
			// Single repair bill lookup with no state filter, unlike the confirmation list.
			return FixedAssetsRepairs(user, factory, billNo, null, null, null, null, null, null, null, null, null, 1, limit);
		}

		/// <summary>
		/// 查看资产报废单
		/// </summary>
		/// <param name="user"></param>
		/// <param name="factory"></param>
		/// <param name="billNo"></param>
		/// <param name="limit"></param>
		[SysLogFilter("查看资产报废单")]
		[HttpPost]
		public ActionResult FixedAssetsScrapView(MemberShip user, ICBCRMQueryFactory factory, string billNo, int limit = 500) {
			// Single scrap bill lookup: page 1, up to 500 rows.
			return FixedAssetsScrap(user, factory, billNo, null, null, null, null, null, null, 1, limit);
		}

		/// <summary>
		/// 固定资产手动折旧
		/// </summary>
		/// <param name="user"></param>
		/// <param name="factory"></param>
		/// <param name="ids"></param>
		/// <param name="year"></param>
		/// <param name="month"></param>
		[SysLogFilter("固定资产手工折旧")]
		public ActionResult FixedAssetsDepreciationAdd(MemberShip user, ICBCRMQueryFactory factory, List<long> ids, int? year, int? month) {
			//权限检查
			if (!user.HasAuthorize(0, 0, AuthCheckBehavior.Return))
				return ToJson(false, "没有权限", "");

			//日期处理
			if (year == null || year <= 0) {
				// A missing, zero or negative year falls back to the current year, so depreciation
				// always runs for some concrete month.
				year = DateTime.Now.Year;
			}

			// Month is checked only for being missing or not positive; a value above 12 is passed
			// on as given.
			if (month == null || month <= 0) {
				month = DateTime.Now.Month;
			}

			//折旧
			fixedAssetsDepreciationAdd(user.Current, factory, ids, (int)year, (int)month);

			return ToJson(true, "折旧成功", "");
		}

		/// <summary>
		/// 车辆档案列表
		/// </summary>
		/// <param name="user"></param>
		/// <param name="factory"></param>
		/// <param name="carNo"></param>
		/// <param name="carState"></param>
		/// <param name="state"></param>
		/// <param name="useTime"></param>
		/// <param name="page"></param>
		/// <param name="limit"></param>
		[SysLogFilter("查看车辆档案列表")]
		public ActionResult Car(MemberShip user, ICBCRMQueryFactory factory, string carNo, int? carState, int? state, DateTime? useTime, int page = 1, int limit = 20) {
			//权限检查
			if (!user.HasAuthorize(0, 0, AuthCheckBehavior.Return)) {
				return ToJson(false, MELVABEX.Models.Exceptions.MELVABEXErrorCode.NotAuthoriseMsg, "");
			}

			//查数据
			var tmp = factory.Create<Car>(true, new DataAuthAdapterMetaData(0, "", ""));

			//按车辆编号过滤
			if (carNo != null && carNo != "")
				tmp = tmp.Where(p => p.CarNo.Contains(carNo));
		 
			//按车辆状态过滤
			if (carState != null)
				tmp = tmp.Where(p => p.CarState == carState);

			//按业务状态过滤
			if (state != null)
				tmp = tmp.Where(p => p.State == state);

			//日统计
			if (useTime != null) {
				var useTime1 = ((DateTime)useTime).Date;
				// The window runs from midnight to one millisecond before the next midnight, so a
				// trip counts for the day only if it both begins and ends inside that calendar
				// day; e.g. 2:00 selects 00:00:00.000 to 23:59:59.999 of that date.
				var useTime2 = useTime1.AddDays(1).AddMilliseconds(-1);
				// Trips that cross midnight fall out of both days' results, because BeginTime and
				// EndTime must each lie inside the window.
				tmp = tmp.Where(p => p.BeginTime >= useTime1 && p.EndTime <= useTime2);
			}

			// Ordering by Id before paging keeps page boundaries stable between requests.
			var list = tmp.OrderBy(p => p.Id)
					.ToPagers(page, limit);
			//查数据
			return ToJson(true, "", "", list, c => {
				c.Visible<Car>(
					p=>p.Code,
					p=>p.CarNo,
					p=>p.OwnType,
					p=>p.OwnName,
					p=>p.Unit,
					p=>p.CarType,
					p=>p.Brand,
					p=>p.FuelType,
					p=>p.Displacement,
					p=>p.NumberPlate,
					p=>p.Chassis,
					p=>p.Engine,
					p=>p.BuyTime,
					p=>p.VehAge,
					p=>p.StopAge,
					p=>p.ScrapTime,
					p=>p.Color,
					p=>p.InsureName,
					p=>p.BelongTo,
					p=>p.CarState,
					p=>p.Image,
					p=>p.State,
					p=>p.Id
					);
			});
		}

	}
}
