/*
 * Serves JSON MVC actions for resumes, interview notifications, interview reviews and resume
 * history, and builds every response through ToJson. Deletions call MoveToRecycleBin instead of
 * removing rows, and the listing queries keep only records whose InRecycleBin is false. Adding a
 * notification saves it first, then sets the linked resume's state through SetResumeState and
 * appends a history entry through ResumeHistoryAdd. Adding or editing a review that carries a
 * score calls SetScore for the review's resume. Only the two resume deletions check a permission
 * through memberShip.HasAuthorize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using System.Linq.Expressions;
using MELVABEX.Utils;


namespace MELVABEX.Controllers
{
    public partial class HRController : BaseController
    {
        #region 简历
        /// <summary>
        /// 删除简历
        /// </summary>
        /// <param name="id">简历的ID</param>
        /// <returns>ActionResult</returns>
        [HttpPost, SysLogFilter("删除简历")]
        public ActionResult ResumeDel(Resume model, long id, MemberShip memberShip)
        {
            // The flag stays false unless the permission check passes, so an unauthorized caller
            // gets a false flag and the failure message.
            bool success = false;

            // The bool result alone decides whether the resume is moved; without permission
            // nothing changes.
            bool hasAuthorize = memberShip.HasAuthorize(6030204, 0, AuthCheckBehavior.Return);//是否有删除权限
            if (hasAuthorize)
            {
                success = true;
                model.MoveToRecycleBin();
            }
            return ToJson(success, success ? "删除成功" : "删除失败", "status-15648");
        }
        /// <summary>
        /// 批量删除简历
        /// </summary>
        /// <param name="deleteIds">简历的ID</param>
        /// <returns>ActionResult</returns>
        [HttpPost, SysLogFilter("删除简历")]
        public ActionResult ResumeDelAll(ICBCRMQueryFactory factory, MemberShip memberShip, Resume model, List<long> deleteIds)
        {
            bool hasAuthorize = memberShip.HasAuthorize(6030204, 0, AuthCheckBehavior.Return);//是否有删除权限
            // All ids go to MoveToRecycleBin in one call, and only when authorized; the response
            // flag is the permission result itself.
            if (hasAuthorize)
                model.MoveToRecycleBin(deleteIds);//移入回收站
            return ToJson(hasAuthorize, hasAuthorize ? "删除成功" : "删除失败", "status-15648");
        }
        #endregion

        #region 通知面试
        /// <summary>
        /// 通知面试
        /// </summary>
        /// <param name="resumeid">简历id</param>
        [HttpGet, SysLogFilter("查看通知面试列表")]
        public ActionResult ResumeNotify(ICBCRMQueryFactory factory, long? resumeid)
        {
            // The query is composed lazily, so the optional resume filter below is added to the
            // same recycle-bin filter.
            var data = factory.Create<Notify>().Where(l => l.InRecycleBin == false);
            // When resumeid is null, every notification not in the recycle bin is returned.
            if (resumeid != null)
            {
                data = data.Where(l => l.ResumeId == resumeid);
            }
            var user = factory.Create<User>().ToList();
            return ToJson(true, "", "status-15648", data);
        }

        /// <summary>
        /// 新增简历通知
        /// </summary>
        [HttpPost, SysLogFilter("新增通知面试")]
        public ActionResult ResumeNotifyAdd(ICBCRMQueryFactory factory, Notify model, MemberShip memberShip)
        {
            Int32 resume_state;

            // The notification is saved before the resume is touched, so it is stored even when it
            // has no ResumeId.
            model.Save();

            long? resumeid = model.ResumeId;
            long? type = model.Type;
            
            // Type 1 gives resume state 7, and any other Type, including null, gives 4. For
            // example, Type 2 sets state 4.
            if (model.Type == 1)
            {
                resume_state = 7;
            }
            else
            {
                resume_state = 4;
            }

            //根据简历id设置简历状态
            if (resumeid!=null)
            {
                string history = type == 1 ? "" : "";
                // Value is read only inside the null check. The state is set first, and then a
                // history entry is added for the same resume.
                SetResumeState(factory, resumeid.Value, resume_state);
                ResumeHistoryAdd(factory, resumeid.Value, history);
            }
            return ToJson(true, "已通知面试", "status-15648");
        }

        /// <summary>
        /// 简历编辑通知
        /// </summary>
        [HttpPost, SysLogFilter("编辑通知面试")]
        public ActionResult ResumeNotifyEdit(Notify model, MemberShip memberShip, long id)
        {
            model.Update();
            return ToJson(true, "编辑成功", "status-15648");
        }
        /// <summary>
        /// 删除简历通知
        /// </summary>
        [HttpPost, SysLogFilter("删除通知面试")]
        public ActionResult ResumeNotifyDel(Notify model, MemberShip memberShip, long id)
        {
            // The notification is moved to the recycle bin, and the response always reports
            // success.
            model.MoveToRecycleBin();
            return ToJson(true, "删除成功", "status-15648");
        }
        /// <summary>
        /// 批量删除简历通知
        /// </summary>
        [HttpPost, SysLogFilter("删除通知面试")]
        public ActionResult ResumeNotifyDelAll(Notify model, MemberShip memberShip, List<long> deleteIds)
        {
            // Every id in deleteIds is moved in a single call, and the response always reports
            // success.
            model.MoveToRecycleBin(deleteIds);
            return ToJson(true, "删除成功", "status-15648");
        }
        #endregion

        #region 面试点评

        /// <summary>
        /// 面试点评
        /// </summary>
        [HttpGet, SysLogFilter("查看面试点评列表")]
        public ActionResult ResumeInterview(ICBCRMQueryFactory factory, long resumeid)
        {
            // resumeid is not nullable, so this returns only the non-recycled reviews of one given
            // resume.
            var data = factory.Create<Interview>().Where(l => l.InRecycleBin == false && l.ResumeId == resumeid);
            var dicdata = factory.Create<DictionaryData>().ToList();
            var user = factory.Create<User>().ToList();
            return ToJson(true, "", "status-15648", data);
        }

        /// <summary>
        /// 新增面试点评
        /// </summary>
        [HttpPost, SysLogFilter("新增面试点评")]
        public ActionResult ResumeInterviewAdd(ICBCRMQueryFactory factory, Interview model, MemberShip memberShip)
        {
            model.Save();
            // SetScore runs only for a review that has a score, and such a review must carry a
            // ResumeId because .Value is read.
            if (model.Score != null)
            {
                SetScore(factory, model.ResumeId.Value);
            }
            return ToJson(true, "新增成功", "status-15648");
        }

        /// <summary>
        /// 编辑面试点评
        /// </summary>
        [HttpPost, SysLogFilter("编辑面试点评")]
        public ActionResult ResumeInterviewEdit(ICBCRMQueryFactory factory, Interview model, MemberShip memberShip, long id)
        {
            // Like the add path, an edit recomputes through SetScore only when the edited review
            // has a score.
            model.Update();
            if (model.Score != null)
            {
                SetScore(factory, model.ResumeId.Value);
            }
            return ToJson(true, "编辑成功", "status-15648"); 
        }

        #endregion

        #region 简历操作历史
        /// <summary>
        /// 获取简历操作历史
        /// </summary>
        [HttpGet]
        public ActionResult GetResumeHistory(ICBCRMQueryFactory factory, long? resumeid)
        {
            var history = factory.Create<ResumeHistory>().Where(l => l.InRecycleBin == false);
            if (resumeid != null)
            {
                history = history.Where(l => l.ResumeId == resumeid);
            }
            // Entries are returned newest first by Date, after the optional resume filter.
            var query = history.OrderByDescending(l=>l.Date);
            return ToJson(true, "", "status-15648", query);
        }
        #endregion
    }
}
