/*
 * Serves the HR planning and recruitment screens as JSON endpoints. Two lookups return fixed
 * dictionary lists, and plan and recruitment records are added, edited, viewed, listed and deleted
 * through models the request binds. Each write first asks the caller's MemberShip whether a given
 * code is authorized. Only then does it call Save, Update or MoveToRecycleBin, and it returns that
 * same flag as the result's success value. The recruitment list leaves out rows marked
 * InRecycleBin.
 */
#region
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using Brivenex.QDF.LinqToHqlProvider;
using Brivenex.QDF.Core.Collections;
using MELVABEX.Models;
#endregion
namespace MELVABEX.Controllers
{
    public partial class HRController : BaseController
    {
        [HttpGet]
        public ActionResult GetPlanningDictionary(ICBCRMQueryFactory factory)
        {
            // ToList runs the query here, so the JSON holds concrete rows, and only rows whose
            // DictionaryId equals this constant are returned.
            var list = factory.Create<DictionaryData>().Where(x => x.DictionaryId == 100032L).ToList();
            return ToJson(true, "", "can", list);
        }

        [HttpPost]
        [ValidateInput(false)]
        [SysLogFilter("新增规划制定")]
        public ActionResult PlanningAdd(HRPlan model, MemberShip memberShip)
        {
            // The check's result is kept as a flag that decides both whether the save runs and
            // which message and success value the caller receives.
            var checks = memberShip.HasAuthorize(6020102L, 0L, AuthCheckBehavior.Return);

            if (checks)
            {
                // The current user is stamped onto the plan only when one is known; otherwise
                // AddUser keeps whatever the bound model carried.
                if (memberShip != null && memberShip.Current != null)
                    model.AddUser = memberShip.Current;
                model.Save(null);
            }

            return ToJson(checks, checks ? "添加成功" : "您没有权限进行该操作", "can", null, null);
        }
        [HttpPost]
        [ValidateInput(false)]
        [SysLogFilter("编辑规划制定")]
        public ActionResult PlanningEdit(HRPlan model, MemberShip memberShip, long id)
        {
            var checks = memberShip.HasAuthorize(6020103L, 0L, AuthCheckBehavior.Return);

            if (checks)
            {
                if (memberShip != null && memberShip.Current != null)
                    model.AddUser = memberShip.Current;
                // As in PlanningAdd, AddUser is set to the current user before Update runs, so the
                // editor replaces the value bound from the request.
                model.Update();
            }

            return ToJson(checks, checks ? "添加成功" : "您没有权限进行该操作", "can", null, null);
        }

        [HttpGet]
        [SysLogFilter("查看规划制定详情")]
        public ActionResult PlanningDetial(HRPlan model, long id)
        {
            // The bound model goes back unchanged, and the empty callback adds nothing to the
            // result.
            return ToJson(true, "", "can", model, sar => { });
        }

        [HttpPost]
        [SysLogFilter("删除规划制定")]
        public ActionResult PlanningDel(HRPlan model, MemberShip memberShip, long id)
        {
            var checks = memberShip.HasAuthorize(6020104L, 0L, AuthCheckBehavior.Return);

            // When the check fails nothing is touched and the caller gets the permission message.
            if (checks) model.MoveToRecycleBin();

            return ToJson(checks, checks ? "删除成功" : "您没有权限进行该操作", "can", null, null);
        }
        [HttpPost]
        [SysLogFilter("删除规划制定")]
        public ActionResult PlanningDelAll(HRPlan model, MemberShip memberShip, List<long> deleteIds)
        {
            // Bulk delete uses the same authorization code as the single delete, so one grant
            // covers both, and deleteIds is handed to MoveToRecycleBin as bound.
            var checks = memberShip.HasAuthorize(6020104L, 0L, AuthCheckBehavior.Return);
            if (checks) model.MoveToRecycleBin(deleteIds);
            return ToJson(checks, checks ? "批量删除成功" : "您没有权限进行该操作", "can", null, null);
        }


        #region 招聘管理
        [HttpGet]
        [SysLogFilter("查看招聘管理")]
        public ActionResult RecruitmentManage()
        {
            return View();
        }
        [SysLogFilter("查看招聘计划列表")]
        public ActionResult Recruitment(ICBCRMQueryFactory factory, MemberShip memberShip, string keyword, int pageIndex = 1, int pageSize = 20)
        {
            // Rows with InRecycleBin set are filtered out, so records moved there by
            // RecruitmentDel or RecruitmentDelAll no longer appear in this list.
            var list = factory.Create<RecruitmentApply>(true, new DataAuthAdapterMetaData(6030100, "RecruitmentApply", "")).Where(x => x.InRecycleBin == false);
            // A null or empty keyword applies no title filter; otherwise only titles containing
            // the keyword match.
            if (!string.IsNullOrEmpty(keyword))
            {
                list = list.Where(x => x.Title.Contains(keyword));
            }
            // Ordering by Id descending puts the highest Ids first before paging; with no paging
            // arguments, pageIndex 1 and pageSize 20 are passed to ToPagers.
            var pageList = list.OrderByDescending(x => x.Id).ToPagers(pageIndex, pageSize);
            var depart = factory.Create<Group>().ToList();
            var user = factory.Create<User>().ToList();
            // The result carries no place for the department and user lists beside the page.
            Action<SysActionResult> act = sar => { };
            return ToJson(true, "", "can", pageList, act);
        }
        [HttpPost]
        [SysLogFilter("删除招聘计划")]
        public ActionResult RecruitmentDel(RecruitmentApply model, MemberShip memberShip, long id)
        {
            var checks = memberShip.HasAuthorize(6030104L, 0L, AuthCheckBehavior.Return);
            if (checks) model.MoveToRecycleBin();
            return ToJson(checks, checks ? "删除成功" : "您没有权限进行该操作", "can", null, null);
        }
        [HttpPost]
        [SysLogFilter("删除招聘计划")]
        public ActionResult RecruitmentDelAll(RecruitmentApply model, MemberShip memberShip, List<long> deleteIds)
        {
            var checks = memberShip.HasAuthorize(6030104L, 0L, AuthCheckBehavior.Return);
            if (checks) model.MoveToRecycleBin(deleteIds);
            return ToJson(checks, checks ? "批量删除成功" : "您没有权限进行该操作", "can", null, null);
        }

        [HttpPost]
        [ValidateInput(false)]
        [SysLogFilter("新增招聘计划")]
        public ActionResult RecruitmentAdd(RecruitmentApply model, MemberShip memberShip)
        {
            var checks = memberShip.HasAuthorize(6030102L, 0L, AuthCheckBehavior.Return);
            // Unlike PlanningAdd, no AddUser is set here, so the record is saved with its fields
            // exactly as bound from the request.
            if (checks) model.Save(null);
            return ToJson(checks, checks ? "添加成功" : "您没有权限进行该操作", "can", null, null);
        }
        [HttpPost]
        [ValidateInput(false)]
        [SysLogFilter("编辑招聘计划")]
        public ActionResult RecruitmentEdit(RecruitmentApply model, MemberShip memberShip, long id)
        {
            var checks = memberShip.HasAuthorize(6030103L, 0L, AuthCheckBehavior.Return);
            // Edit needs its own code, distinct from add and delete, and on success reports the
            // same text as the add action.
            if (checks) model.Update();
            return ToJson(checks, checks ? "添加成功" : "您没有权限进行该操作", "can", null, null);
        }

        [HttpGet]
        public ActionResult GetRecruitmentDictionary(ICBCRMQueryFactory factory)
        {
            // Follows the same pattern as GetPlanningDictionary with a different DictionaryId, so
            // the two lookups return separate lists.
            var list = factory.Create<DictionaryData>().Where(x => x.DictionaryId == 100006L).ToList();
            return ToJson(true, "", "can", list);
        }
        #endregion
    }
}
