/*
 * Serves JSON endpoints for vehicle insurance records and vehicle maintenance records. Each action
 * first checks the user's authorization and returns a failed JSON result if it is denied. List
 * actions build a query through the factory, add optional filters, order by Id and page the result
 * with ToPagers. Adding and updating insurance both run validCarInsure and, if it passes, call
 * SaveOrUpdate and then SubmitChange. CarUseSearch hands its work to CarApply.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.Core.Collections;
using Brivenex.QDF.LinqToHqlProvider;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    public partial class OfficeController : BaseController
    {
        #region 车辆保险

        /// <summary>
        /// 用车信息查询
        /// </summary>
        [SysLogFilter("用车信息查询")]
        public ActionResult CarUseSearch(
            MemberShip user,
            ICBCRMQueryFactory factory,
            int? state,
            DateTime? beginTime,
            DateTime? endTime,
            int page = 1, int limit = 20)
        {
            if (!user.HasAuthorize())
            {
                return ToJson(false, "对不起，您无此权限！", "");
            }
            // Passes null for the two arguments between factory and state, so only state and the
            // time range narrow the search.
            return CarApply(
                   user,
                   factory,
                   null,
                   null,
                   state,
                   beginTime,
                   endTime,
                   page,
                   limit);
        }

        /// <summary>
        /// 车辆保险列表
        /// </summary>
        [SysLogFilter("查看车辆保险列表")]
        public ActionResult CarInsure(MemberShip user, ICBCRMQueryFactory factory, long? carid, int page = 1, int limit = 20)
        {
            if (!user.HasAuthorize())
            {
                return ToJson(false, "对不起，您无此权限！", "");
            }

            // The base query is created with data-authorization metadata, and the filters below
            // are layered onto it before it runs.
            IQueryable<CarInsure> list = factory.Create<CarInsure>(true, new DataAuthAdapterMetaData(0, "", ""));
            if (carid != null)
            {
                // Applied only when carid is given; without it, every record from the base query
                // is listed.
                list = list.Where(x => x.Car.Id == carid);
            }
            // Ordering by Id before paging keeps page contents consistent between requests.
            IPagers<CarInsure> pager = list.OrderBy(x => x.Id).ToPagers(page, limit);

            return ToJson(true, "", "", pager, dict => { });
        }

        /// <summary>
        /// 新增车辆保险
        /// </summary>
        [HttpPost]
        [SysLogFilter("新增车辆保险")]
        public ActionResult CarInsureAdd(MemberShip user, ICBCRMQueryFactory factory, CarInsure model)
        {
            if (!user.HasAuthorize())
            {
                return ToJson(false, "对不起，您无此权限！", "");
            }

            // Validation runs before any write; a non-empty result names the missing fields, and
            // nothing is saved.
            string result = validCarInsure(factory, model);
            if (result != "")
            {
                return ToJson(false, result, "");
            }

            factory.Repository.SaveOrUpdate(model);
            factory.Repository.SubmitChange();
            // Id and AddTime are read after SubmitChange, so the response carries the values as
            // they stand after saving.
            return ToJson(true, "新增车辆保险成功！", "", new { id = model.Id, addtime = model.AddTime });
        }

        /// <summary>
        /// 车辆保险修改
        /// </summary>
        [SysLogFilter("编辑车辆保险")]
        [HttpPost]
        public ActionResult CarInsureUpdate(MemberShip user, ICBCRMQueryFactory factory, CarInsure model, long id)
        {
            // Unlike the other actions, this check passes 0 and the posted model's Id to
            // HasAuthorize.
            if (!user.HasAuthorize(0, model.Id))
            {
                return ToJson(false, "对不起，您无此权限！", "");
            }

            // Uses the same required-field rules as adding, so an update cannot clear the car or
            // the company.
            string result = validCarInsure(factory, model);
            if (result != "")
            {
                return ToJson(false, result, "");
            }

            factory.Repository.SaveOrUpdate(model);
            factory.Repository.SubmitChange();
            return ToJson(true, "车辆保险成功！", "", null);
        }

        /// <summary>
        /// 检查车辆保险字段
        /// </summary>
        private string validCarInsure(ICBCRMQueryFactory factory, CarInsure model)
        {
            //校验
            string check = "";
            List<string> checkList = new List<string>();
            if (model == null)
            {
                // A null model returns at once with its own message, before any field is read.
                return "model为空";
            }

            // A car whose Id is zero or negative counts as missing, just like a null car.
            if (model.Car == null || model.Car.Id <= 0)
            {
                checkList.Add("车辆购置信息");
            }

            if (model.InsuranceCompany == null || model.InsuranceCompany == "")
            {
                checkList.Add("保险公司");
            }

            if (checkList.Count > 0)
            {
                // For example, if both the car and the company are missing, the result is their
                // two labels joined by a comma; an empty string means the model is valid.
                check = string.Join(",", checkList);
            }

            return check;
        }

        /// <summary>
        /// 查看车辆保险详情
        /// </summary>
        [SysLogFilter("查看车辆保险")]
        public ActionResult CarInsureView(MemberShip user, ICBCRMQueryFactory factory, long id)
        {
            if (!user.HasAuthorize())
            {
                return ToJson(false, "对不起，您无此权限！", "");
            }
            var model = factory.Create<CarInsure>().FirstOrDefault(x => x.Id == id);
            if (model == null)
            {
                return ToJson(false, "车辆保险不存在", "");
            }

            //加载数据
            var dicts = getDicts(factory, carDids["where_insure"]);
            var insureData = new List<string>();
            // Falls back to 0 when the record has no car, so the sibling query below filters on
            // car Id 0.
            long carid = model.Car != null ? model.Car.Id : 0;
            // Lists every insurance record of the same car, including the one being viewed.
            var list = factory.Create<CarInsure>().Where(x => x.Car.Id == carid).ToList();
            var data = new
            {
                model = model,
                list = list,
                dicts = dicts,
                insureData = insureData,
                carid = carid
            };
            return ToJson(true, "", "", data);
        }

        #endregion

        #region 车辆维修保养

        /// <summary>
        /// 车辆维修保养查询
        /// </summary>
        [SysLogFilter("查看车辆维修保养列表")]
        public ActionResult CarService(MemberShip user, ICBCRMQueryFactory factory, string serverType, long? carid, int? year, int page = 1, int limit = 20)
        {
            if (!user.HasAuthorize())
            {
                return ToJson(false, "对不起，您无此权限！", "");
            }

            IQueryable<CarService> list = factory.Create<CarService>(true, new DataAuthAdapterMetaData(0, "", ""));

            // A null or empty service type skips this filter.
            if (serverType != null && serverType != "")
            {
                list = list.Where(x => x.ServerType == serverType);
            }

            if (carid != null)
            {
                list = list.Where(x => x.Car.Id == carid);
            }

            if (year != null)
            {
                // Matches records whose ServerTime falls in the requested calendar year.
                list = list.Where(x => x.ServerTime.Value.Year == year);
            }

            IPagers<CarService> pager = list.OrderBy(x => x.Id).ToPagers(page, limit);

            // The empty callback adds nothing to the paged result's dictionary.
            return ToJson(true, "", "", pager, dict => { });
        }
        #endregion

    }
}
