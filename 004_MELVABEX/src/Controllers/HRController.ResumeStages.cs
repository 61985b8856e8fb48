/*
 * Serves the HR resume screens: stage pages that list resumes by interview state, JSON endpoints
 * that add or edit a resume, change its state or blacklist flag, and a query for the next sort
 * number. Each stage page builds its own list of state codes and hands that list and all of its
 * filters to the shared ResumeBase helper. Each write endpoint first checks a permission code on
 * memberShip, then saves or updates the bound model and, in most cases, records a history entry
 * through ResumeHistoryAdd. Every write endpoint returns the permission result as the JSON success
 * flag, with the matching message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using Newtonsoft.Json;
namespace MELVABEX.Controllers
{
    public partial class HRController : BaseController
    {
        #region 简历管理
        /// <summary>
        /// 简历审核页
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult ResumeAudition(ICBCRMQueryFactory factory, MemberShip memberShip, string keyword, int? sex, long? degree, int? graduate, long? ismarry, long? driving, long? vehicle, long? sourceId, int? addtime, long? skilllevel, int? isback, long? id, int pageIndex = 1, int pageSize = 20)
        {
            // Passes states 4, 5 and 6, which the state switch labels first interview failed,
            // eliminated after first interview and preparing first interview.
            var list = new List<int>();
            list.Add(4);
            list.Add(5);
            list.Add(6);
            return this.ResumeBase(factory, memberShip, keyword, sex, degree, graduate, ismarry, driving, vehicle, sourceId, addtime, skilllevel, isback, id, list, "", pageIndex, pageSize);
        }
        /// <summary>
        /// 简历复试页
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult ResumeReexamine(ICBCRMQueryFactory factory, MemberShip memberShip, string keyword, int? sex, long? degree, int? graduate, long? ismarry, long? driving, long? vehicle, long? sourceId, int? addtime, long? skilllevel, int? isback, long? id, int pageIndex = 1, int pageSize = 20)
        {
            // Passes states 7, 8 and 9, which the switch labels preparing second interview, second
            // interview passed and eliminated after second interview.
            var list = new List<int>();
            list.Add(7);
            list.Add(8);
            list.Add(9);
            return this.ResumeBase(factory, memberShip, keyword, sex, degree, graduate, ismarry, driving, vehicle, sourceId, addtime, skilllevel, isback, id, list, "", pageIndex, pageSize);
        }
        /// <summary>
        /// 简历录用页
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult ResumeHire(ICBCRMQueryFactory factory, MemberShip memberShip, string keyword, int? sex, long? degree, int? graduate, long? ismarry, long? driving, long? vehicle, long? sourceId, int? addtime, long? skilllevel, int? isback, long? id, int pageIndex = 1, int pageSize = 20)
        {
            // Passes only state 10, which the switch labels recommended for hire.
            var list = new List<int>();
            list.Add(10);
            return this.ResumeBase(factory, memberShip, keyword, sex, degree, graduate, ismarry, driving, vehicle, sourceId, addtime, skilllevel, isback, id, list, "", pageIndex, pageSize);
        }
        /// <summary>
        /// 简历到岗页
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult ResumeJoin(ICBCRMQueryFactory factory, MemberShip memberShip, string keyword, int? sex, long? degree, int? graduate, long? ismarry, long? driving, long? vehicle, long? sourceId, int? addtime, long? skilllevel, int? isback, long? id, int pageIndex = 1, int pageSize = 20)
        {
            // Passes only state 13, which the switch labels joined.
            var list = new List<int>();
            list.Add(13);
            return this.ResumeBase(factory, memberShip, keyword, sex, degree, graduate, ismarry, driving, vehicle, sourceId, addtime, skilllevel, isback, id, list, "", pageIndex, pageSize);
        }
        /// <summary>
        /// 简历未入职页
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult ResumeWithout(ICBCRMQueryFactory factory, MemberShip memberShip, string keyword, int? sex, long? degree, int? graduate, long? ismarry, long? driving, long? vehicle, long? sourceId, int? addtime, long? skilllevel, int? isback, long? id, int pageIndex = 1, int pageSize = 20)
        {
            // The not-joined page lists only state 0, which the state switch labels not joined.
            var list = new List<int>();
            list.Add(0);
            return this.ResumeBase(factory, memberShip, keyword, sex, degree, graduate, ismarry, driving, vehicle, sourceId, addtime, skilllevel, isback, id, list, "", pageIndex, pageSize);
        }
        /// <summary>
        /// 简历淘汰页
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult ResumeNoHire(ICBCRMQueryFactory factory, MemberShip memberShip, string keyword, int? sex, long? degree, int? graduate, long? ismarry, long? driving, long? vehicle, long? sourceId, int? addtime, long? skilllevel, int? isback, long? id, int pageIndex = 1, int pageSize = 20)
        {
            // Passes only state 11, which the switch labels second interview failed; state 12 is
            // not in this page's list.
            var list = new List<int>();
            list.Add(11);
            return this.ResumeBase(factory, memberShip, keyword, sex, degree, graduate, ismarry, driving, vehicle, sourceId, addtime, skilllevel, isback, id, list, "", pageIndex, pageSize);
        }

        /// <summary>
        /// 新增简历
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("新增简历")]
        [ValidateInput(false)]
        public ActionResult ResumeAdd(ICBCRMQueryFactory factory, Resume model, MemberShip memberShip)
        {
            // Permission code 6030202 is only used for adding. Its result controls whether the
            // save runs and also sets the JSON flag and message.
            bool hasAuthorize = memberShip.HasAuthorize(6030202, 0, AuthCheckBehavior.Return);
            if (hasAuthorize)
            {
                model.Save();
                // The history entry is written after Save and uses model.Id as it stands at that
                // point, so the save must come first.
                this.ResumeHistoryAdd(factory, model.Id, "新增简历");
            }
            return this.ToJson(hasAuthorize, hasAuthorize ? "操作成功" : "您没有权限进行操作", "");
        }

        /// <summary>
        /// 修改简历
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("编辑简历")]
        [ValidateInput(false)]
        public ActionResult ResumeEdit(ICBCRMQueryFactory factory, Resume model, MemberShip memberShip, long id)
        {
            // Uses code 6030203, the same code that guards the state and blacklist edits. Unlike
            // add, this path writes no history entry.
            bool hasAuthorize = memberShip.HasAuthorize(6030203, 0, AuthCheckBehavior.Return);
            if (hasAuthorize)
            {
                model.Update();
            }
            return this.ToJson(hasAuthorize, hasAuthorize ? "操作成功" : "您没有权限进行操作", "");
        }

        /// <summary>
        /// 修改简历简历状态
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ValidateInput(false)]
        public ActionResult ResumeEditState(ICBCRMQueryFactory factory, Resume model, MemberShip memberShip, long id)
        {
            // Uses the same permission code as a plain edit, so anyone who can edit a resume can
            // also change its state.
            bool hasAuthorize = memberShip.HasAuthorize(6030203, 0, AuthCheckBehavior.Return);
            string msg = "";
            if (hasAuthorize)
            {
                // The update runs before the message is built, so the state is stored even when it
                // matches no case below.
                model.Update();
                int? state = model.State;
                // A null State becomes -1, which matches no case. For example, State null gives
                // -1, msg stays "", and an empty history entry is still written.
                int intState = state ?? -1;
                switch (intState)
                {
                    case 1://待面试
                        // string.Format with no arguments returns the text unchanged. The same
                        // holds for every case below.
                        msg = string.Format("修改简历的面试状态为：待面试");
                        break;
                    case 2://转院内推荐
                        msg = string.Format("修改简历的面试状态为：转院内推荐");
                        break;
                    case 3://初试成功 
                        msg = string.Format("修改简历的面试状态为：初试成功");
                        break;
                    case 4://初试失败
                        msg = string.Format("修改简历的面试状态为：初面失败");
                        break;
                    case 5://初试后淘汰
                        msg = string.Format("修改简历的面试状态为：初试后淘汰");
                        break;
                    case 6://准备初试
                        msg = string.Format("修改简历的面试状态为：准备初试");
                        break;
                    case 7://准备复试
                        msg = string.Format("修改简历的面试状态为：准备复试");
                        break;
                    case 8://复试成功
                        msg = string.Format("修改简历的面试状态为：复试成功");
                        break;
                    case 9://复试后淘汰
                        msg = string.Format("修改简历的面试状态为：复试后淘汰");
                        break;
                    case 10://推荐录用
                        msg = string.Format("修改简历的面试状态为：推荐录用");
                        break;
                    case 11://复试失败
                        msg = string.Format("修改简历的面试状态为：复试失败");
                        break;
                    case 12://已淘汰 
                        msg = string.Format("修改简历的面试状态为：已淘汰");
                        break;
                    case 13://已入职
                        msg = string.Format("修改简历的面试状态为：已入职");
                        break;
                    case 0://未入职
                        msg = string.Format("修改简历的面试状态为：未入职");
                        break;
                }
                // The history entry is keyed by the id parameter, not model.Id. Any state outside
                // 0 to 13 leaves msg empty.
                this.ResumeHistoryAdd(factory, id, msg);
            }
            return this.ToJson(hasAuthorize, hasAuthorize ? "操作成功" : "您没有权限进行操作", "");
        }

        /// <summary>
        /// 修改简历黑白名单信息
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [ValidateInput(false)]
        [HttpPost]
        public ActionResult ResumeEditBack(ICBCRMQueryFactory factory, Resume model, MemberShip memberShip, long id)
        {
            bool hasAuthorize = memberShip.HasAuthorize(6030203, 0, AuthCheckBehavior.Return);
            if (hasAuthorize)
            {
                model.Update();
                // Reading IsBack.Value when IsBack is null throws, after Update has already run.
                // true records joining the blacklist; false records removal from it.
                ResumeHistoryAdd(factory, id, (model.IsBack.Value ? "加入黑名单" : "解除黑名单"));
            }
            return this.ToJson(hasAuthorize, hasAuthorize ? "操作成功" : "您没有权限进行操作", "");
        }
        #endregion


        #region 统计界面_ 月度 年度 季度统计
        /// <summary>
        /// 统计界面_ 月度 年度 季度统计
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult GetResumeSort(ICBCRMQueryFactory factory, int state)
        {
            #region 最后一次时间点判定
            // Midnight on the first day of the current month; for example, any time in March gives
            // 1 March 00:00.
            var monthStart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            // Finds, among resumes in the given state with a ReportDay from the month start up to
            // now, the one with the highest Sort. Ties and null Sort values follow the query
            // provider's ordering.
            var tempList = factory.Create<Resume>().Where(u => u.State == state && u.ReportDay >= monthStart && u.ReportDay <= DateTime.Now).OrderByDescending(u => u.Sort).FirstOrDefault();
            #endregion
            
            // The value defaults to 1 when this month has no matching resume or when the top
            // resume has no Sort.
            int index = 1;
            if (tempList != null)
            {
                if (tempList.Sort.HasValue)
                {
                    // For example, a highest Sort of 7 this month gives an index of 8.
                    index = tempList.Sort.Value + 1;
                }
            }
            // The next index is returned inside an anonymous object, so the client reads it as the
            // property named index.
            return this.ToJson(true, "", "", new { index = index });
        }
        #endregion
    }



}
