/*
 * Handles HR actions for resume interview scores and training plans, returning every result as
 * JSON through ToJson. Deleting an interview review moves it to the recycle bin and then
 * recomputes the resume's total score from the interviews still active. SetResumeState and
 * ResumeHistoryAdd each load or create one record and commit it at once. The training plan list
 * pages plans that are not recycled. Adding, editing and deleting a plan each check their own
 * permission code first and change nothing if the check fails.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using NH = NHibernate;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.LinqToHqlProvider;
using MELVABEX.Utility;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 人资基本信息的控制器
    /// </summary>
    public partial class HRController : BaseController
    {
         /// <summary>
        /// 设置简历面试的总成绩
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="resumeid"></param>
        private void SetScore(ICBCRMQueryFactory factory, long resumeid)
        {

            
            // The interviews are still loaded if no resume matches, but nothing is written in that
            // case.
            var resume = factory.Create<Resume>()
               .FirstOrDefault(w => w.Id == resumeid);

            // Only interviews outside the recycle bin count, so a review moved there drops out of
            // the total.
            var list = factory.Create<Interview>()
               .Where(w => w.ResumeId == resumeid && w.InRecycleBin == false).ToList();
            int sum = 0;
            foreach (var item in list)
            {
                // Unscored interviews are skipped rather than counted as zero: scores 80, none and
                // 70 give 150, and a resume with no scored interviews gets 0.
                if (!item.Score.HasValue)
                    continue;
                 sum+=item.Score.Value;
            }
            if (resume != null)
            {
                resume.Score = sum;
                // The score is overwritten with the fresh sum rather than adjusted, so repeated
                // calls give the same result.
                factory.Repository.Update(resume);
                factory.Repository.SubmitChange();
            }
        }
        /// <summary>
        /// 删除简历面试点评
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("删除面试点评")]
        public ActionResult ResumeInterviewDel(ICBCRMQueryFactory factory, Interview model, MemberShip memberShip, long id)
        {
            //需要重新计算总成绩
            model.MoveToRecycleBin();
            // This must run after MoveToRecycleBin so the recomputed total leaves out this review;
            // ResumeId.Value throws if the bound model has no resume id.
            SetScore(factory,model.ResumeId.Value);
            // Success is reported without checking whether a resume was found.
            return ToJson(true, "", "JSON",null,null);
        }

        
        /// <summary>
        /// 设置简历状态
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="resumeid"></param>
        /// <param name="state"></param>
        private void SetResumeState(ICBCRMQueryFactory factory, long resumeid, int state)
        {
            var resume = factory.Create<Resume>()
            .FirstOrDefault(w => w.Id == resumeid);

            if (resume != null)
            {
                // The state is stored as given, with no check on its range.
                resume.State = state;
                factory.Repository.Update(resume);
                factory.Repository.SubmitChange();
            }
        }

        /// <summary>
        /// 添加简历历史
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="resumeid"></param>
        /// <param name="remark"></param>
        private void ResumeHistoryAdd(ICBCRMQueryFactory factory, long resumeid, string remark)
        {
            // Local server time is recorded, not UTC.
            DateTime date = DateTime.Now;
            var model = new ResumeHistory();
            model.ResumeId = resumeid;
            model.Date = date;
            model.Remark = remark;
            // Each call commits one new history row immediately, so two calls add two rows.
            factory.Repository.Save(model);
            factory.Repository.SubmitChange();
        }

        /// <summary>
        /// 培训管理
        /// </summary>
        /// <returns></returns>
         [HttpGet]
         [SysLogFilter("查看培训管理")]
         public ActionResult Training()
         {
             return ToJson(true, "", "JSON", null, null);
         }

        /// <summary>
        /// 培训计划
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="keyword"></param>
        /// <returns></returns>
        [HttpGet]
        [SysLogFilter("查看培训计划")]
         public ActionResult TrainPlan(ICBCRMQueryFactory factory, MemberShip memberShip,string keyword, int pageIndex = 1, int pageSize = 20)
         {
             var users = factory.Create<User>().ToList();
             // The plan query carries data-authorization metadata, and recycled plans are excluded
             // before any keyword filter.
             var q = factory.Create<TrainingProgram>(true, new DataAuthAdapterMetaData(6040100L))
                     .Where(w=> w.InRecycleBin == false) ;
             if (!string.IsNullOrWhiteSpace(keyword))
             {
                 // A blank or whitespace keyword applies no filter; otherwise Subject is matched
                 // as a substring.
                 q = q.Where(w =>w.Subject.Contains(keyword));
             }
             // Newest plans come first by descending Id, and paging defaults to page 1 with 20
             // rows.
             var models = q.OrderByDescending(w => w.Id).ToPagers(pageIndex,pageSize);
             // The result carries no place for the rights, dictionaries and users beside the page.
             Action<SysActionResult> onProcess = (act) => { };
             return ToJson(true, "", "JSON", models, onProcess);
         }

        /// <summary>
        /// 新增培训计划
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("新增培训计划")]
        public ActionResult TrainPlanAdd(TrainingProgram model, MemberShip memberShip)
        {
            // The permission result picks the branch: without it, the failure message returns
            // before the model is saved.
            bool auth = memberShip.HasAuthorize(6040102L,behavior:AuthCheckBehavior.Return);
            if (auth)
            { model.Save(); }
            else
            { return ToJson(auth, "新增培训计划失败，没有相关操作权限", "JSON", null, null); }
            // This success reply is reached only after the save.
            return ToJson(auth, "操作成功!", "JSON", null, null);
        }


        /// <summary>
        /// 编辑培训计划
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("编辑培训计划")]
        public ActionResult TrainPlanUpdate(TrainingProgram model, MemberShip memberShip, long id)
        {
            // Editing uses its own permission code, separate from the add and delete codes.
            bool auth = memberShip.HasAuthorize(6040103L, behavior: AuthCheckBehavior.Return);
            if (auth)
            {
                model.Update();
            }
            else
            { return ToJson(auth, "编辑培训计划失败，没有相关操作权限", "JSON", null, null); }
            return ToJson(auth,"操作成功!", "JSON", null, null);
        }


        /// <summary>
        /// 删除培训计划
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("删除培训计划")]
        [IgnoreValidateFilter]
        public ActionResult TrainPlanDel(TrainingProgram model, MemberShip memberShip, long id)
        {
            bool auth = memberShip.HasAuthorize(6040104L, behavior: AuthCheckBehavior.Return);
            
            if (auth)
            {
                // Deletion is soft: the plan moves to the recycle bin, which TrainPlan then
                // filters out.
                model.MoveToRecycleBin();
            }
            else
            { return ToJson(auth, "删除培训计划失败，没有相关操作权限", "JSON", null, null); }
            return ToJson(auth,"操作成功!", "JSON", null, null);
        }
        
        

    }
}
