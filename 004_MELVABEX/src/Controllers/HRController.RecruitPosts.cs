/*
 * Handles HR recruitment requests: it reads the detail rows of a recruitment application, adds,
 * edits and recycles recruit posts, reads, saves and recycles recruit categories for a tree, and
 * lists résumés one page at a time. Each action receives an ICBCRMQueryFactory. Its Create<T>()
 * gives a query over one entity, and its Repository and NRepository write changes. Saves and
 * updates through Repository are followed by SubmitChange. Recycling goes through
 * NRepository.Update with a new-value expression and a condition. Deleting here never removes a
 * row; it sets InRecycleBin, and the category and résumé reads leave such rows out. Every action
 * answers through the inherited ToJson.
 */
using Brivenex.QDF.IDAL;
using Brivenex.QDF.LinqToHqlProvider;
using MELVABEX.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using System.Linq.Expressions;
using MELVABEX.Utility;
using System.IO;
using System.Runtime.CompilerServices;
namespace MELVABEX.Controllers
{
    public partial class HRController : BaseController
    {

        // =============Recruitment Controller Start

        #region 查看招聘职位

        /// <summary>
        /// 查看招聘职位
        /// </summary>      
        /// <returns></returns>
        [HttpGet]
        [MethodImpl(MethodImplOptions.NoInlining)]//方法级别不能被编译器内联
        public ActionResult GetRecruitmentApplyDetail(ICBCRMQueryFactory factory, Int64 Id)
        {

            List<RecruitmentApplyDetails> applyDetailList = null;
            var model = new { post=new List<Post>(),Id=0L};
            // Returns the detail rows whose RecruitmentApplyId equals Id; an Id with no rows gives
            // an empty list rather than an error.
            applyDetailList = factory.Create<RecruitmentApplyDetails>()
                .Where(m => m.RecruitmentApplyId == Id).ToList();

            model = new { post = factory.Create<Post>().ToList(), Id = Id};

            return ToJson(true, "", "", applyDetailList);
        }


        #endregion


        #region 职位管理
        /// <summary>
        /// 新增招聘职位
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="model"></param>
        /// <param name="memberShip"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        [ValidateInput(false)]
        [SysLogFilter("新增招聘职位")]
        public ActionResult RecruitPostAdd(ICBCRMQueryFactory factory, MELVABEX.Models.Entity.RecruitPost model,MemberShip memberShip)
        {
            var isadd = true;
            if (isadd)
            {
                // Save is also used for new categories in RecruitCategoryAdd. The write is
                // submitted by the SubmitChange call that follows.
                factory.Repository.Save(model);
                factory.Repository.SubmitChange();
            }
            return ToJson(isadd, isadd ? "保存成功" : "保存失败", "", null, null);
        }
        /// <summary>
        /// 编辑招聘职位
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="model"></param>
        /// <param name="memberShip"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SysLogFilter("编辑招聘职位")]
        [HttpPost]
        [ValidateInput(false)]
        public ActionResult RecruitPostEdit( ICBCRMQueryFactory factory,MELVABEX.Models.Entity.RecruitPost model, MemberShip memberShip, long id)
        {
            var isedit = true;

            if (isedit)
            {
               // The row written is chosen from the model as bound from the request, and
               // SubmitChange then submits it.
               factory.Repository.Update(model);
               factory.Repository.SubmitChange();
            }
            return ToJson(true, "编辑成功", "", null, null);
        }

        /// <summary>
        /// 删除招聘职位
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]//方法级别不能被编译器内联
        [HttpPost]
        [SysLogFilter("删除招聘职位")]
        public ActionResult RecruitPostDel(ICBCRMQueryFactory factory, RecruitPost model, long id,MemberShip memberShip)
        {

            bool result = true;
            if (result)
            {
                // Recycles rather than deletes: one conditional update sets InRecycleBin on the
                // post whose Id matches, and the row stays in the table. An id that matches no row
                // changes nothing.
                factory.NRepository.Update<RecruitPost>(a => new RecruitPost { InRecycleBin = true }, a => a.Id == id);
            }
             
            return ToJson(result, result ? "删除成功" : "删除失败", "", null, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SysLogFilter("删除招聘职位")]
        [HttpPost]
        public ActionResult RecruitPostDelAll(ICBCRMQueryFactory factory,MemberShip memberShip,RecruitPost model, List<long> deleteIds)
        {
            bool result = true;

            // An empty deleteIds list skips the database entirely and still answers with success.
            if (result&&(deleteIds.Count() > 0))
            {
                // The posts the statement finds go to the recycle bin, as RecruitPostDel does with one.
                foreach (System.Data.DataRow row in factory.Repository.Find(new string[] { string.Format("select * from RecruitPost where InRecycleBin='false' and Id in({0})", string.Join(",", deleteIds)) }).Tables[0].Rows)
                {
                    // The statement returns only ids that exist and are not yet recycled. For
                    // example, deleteIds [4, 9, 12] joins to "4,9,12"; if 9 is already recycled,
                    // only rows 4 and 12 come back, so two updates run.
                    var rid = Convert.ToInt64(row["Id"]);
                    factory.NRepository.Update<RecruitPost>(a => new RecruitPost { InRecycleBin = true }, a => a.Id == rid);
                }
            }

            return ToJson(result, result ? "删除成功" : "删除失败", "", null, null);
            
        }
        #endregion


        #region 职位分类树


        /// <summary>
        /// 查看职位分类
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="memberShip"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]//方法级别不能被编译器内联
        [HttpGet]
        [SysLogFilter("查看职位分类")]
        public ActionResult RecruitCategory(ICBCRMQueryFactory factory, MemberShip memberShip,long? recruitId)
        {
            // Loads every category not in the recycle bin, then filters in memory. With recruitId
            // 5, only categories whose RecruitmentId is 5 remain; a null, zero or negative
            // recruitId keeps them all.
            List<RecruitCategory> recruitCategoes = factory.Create<RecruitCategory>().Where(m => m.InRecycleBin == false).ToList();
            if (recruitId > 0 && recruitId.HasValue)
            {
                recruitCategoes = recruitCategoes.Where(x => x.RecruitmentId == recruitId).ToList();
            }
            // A root node with Id 1 and the root-directory name is built in memory to top the
            // tree. It is never saved.
            RecruitCategory rootcategory = new RecruitCategory();
            rootcategory.Id = 1;
            rootcategory.Name="根目录";
            recruitCategoes.ForEach(x =>
            {
                // Each category's pId takes its RecruitmentId. A category with RecruitmentId 1
                // therefore gets a pId equal to the root's Id.
                x.pId = x.RecruitmentId;
            });
            // The root is prepended only when at least one category is left, so an empty result
            // goes back as an empty list with no root.
            if (recruitCategoes.Count > 0)
            {
                recruitCategoes.Insert(0, rootcategory);
            }
            return ToJson(true, "", "", recruitCategoes, m => { });
        }




        /// <summary>
        /// 查看职位分类
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="memberShip"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]//方法级别不能被编译器内联
        [HttpGet]
        [SysLogFilter("查看职位分类")]
        public ActionResult RecruitCategoryList(ICBCRMQueryFactory factory, MemberShip memberShip,long? recruitId)
        {
            // Applies the same filtering as RecruitCategory, but adds no root node and leaves pId
            // as loaded.
            List<RecruitCategory> recruitCategoes = factory.Create<RecruitCategory>().Where(m => m.InRecycleBin == false).ToList();
            if (recruitId > 0 && recruitId.HasValue)
            {
                recruitCategoes = recruitCategoes.Where(x => x.RecruitmentId == recruitId).ToList();
            }
            var model = new
            {
                
                categories = recruitCategoes,              

                Recruitments=factory.Create<RecruitmentApply>().Where(m => m.InRecycleBin == false).ToList(),

                
            };
            return ToJson(true, "", "", recruitCategoes, m => { });
        }


        /// <summary>
        /// 编辑职位分类
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]//方法级别不能被编译器内联
        [HttpPost]
        [SysLogFilter("编辑职位分类")]
        public ActionResult RecruitCategoryAdd(ICBCRMQueryFactory factory,List<RecruitCategory> list, MemberShip memberShip)
        {
            // A null or empty list writes nothing and still reports success.
            if (null != list && list.Count > 0)
            {
                foreach (var m in list)
                {
                    // A positive Id means an existing category. It is reloaded and only
                    // RecruitmentId and Name are copied onto it, so its other stored columns keep
                    // their values; an Id with no matching row is skipped without notice.
                    if (m.Id > 0)
                    {
                        var entity = factory.Create<RecruitCategory>().Where(x => x.Id == m.Id).FirstOrDefault();
                        if (null != entity)
                        {
                            entity.RecruitmentId = m.RecruitmentId;
                            entity.Name = m.Name;
                            factory.Repository.Update(entity);
                        }                        
                    }
                    else
                    {
                        // An Id of zero or less means a new category, which is saved exactly as
                        // posted.
                        factory.Repository.Save(m);
                    }
                }
                // SubmitChange is called once after the loop, so the saves and updates for the
                // whole list are submitted in a single call.
                factory.Repository.SubmitChange();
            }
          
            return ToJson(true, "保存成功", "", null, null);
        }


        /// <summary>
        /// 删除职位分类
        /// </summary>
        /// <param name="model"></param>
        /// <param name="id"></param>
        /// <param name="memberShip"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]//方法级别不能被编译器内联
        [SysLogFilter("删除职位分类")]
        [HttpPost]
        public ActionResult RecruitCategoryDel(ICBCRMQueryFactory factory,RecruitCategory model, MemberShip memberShip,long id)
        {
            // Recycles the category with this id the same way posts are recycled, leaving the row
            // in place with InRecycleBin set.
            factory.NRepository.Update<RecruitCategory>(a => new RecruitCategory { InRecycleBin = true }, a => a.Id == id);
            return ToJson(true, "", "", "删除成功", null);
        }


        #endregion



        // =============Resume Controller Start
      
        #region 简历查看

        /// <summary>
        /// 按状态查看简历
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="memberShip"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpGet]
        public ActionResult Resume(ICBCRMQueryFactory factory, MemberShip memberShip, string keyword, int? sex, long? degree, int? graduate, long? ismarry, long? driving, long? vehicle, long? sourceId, int? addtime, long? skilllevel, int? isback, long? id, int? state, int pageIndex = 1, int pageSize=20)
        {
            // A given state becomes a one-item filter list. With no state the list stays empty,
            // ResumeBase adds no state condition, and résumés of every state are listed.
            List<int> listState = new List<int>();
            if (state.HasValue) listState.Add(state.Value);
            return ResumeBase(factory, memberShip, keyword, sex, degree, graduate, ismarry, driving, vehicle, sourceId, addtime, skilllevel, isback, id, listState, "", pageIndex, pageSize);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpGet]
        public ActionResult ResumePlan(ICBCRMQueryFactory factory, MemberShip memberShip, string keyword, int? sex, long? degree, int? graduate, long? ismarry, long? driving, long? vehicle, long? sourceId, int? addtime, long? skilllevel, int? isback, long? id, int pageIndex = 1, int pageSize = 20)
        {
            // Uses the same listing with the state fixed to 3.
            return ResumeBase(factory, memberShip, keyword, sex, degree, graduate, ismarry, driving, vehicle, sourceId, addtime, skilllevel, isback, id, new List<int>{ 3 }, "", pageIndex, pageSize);
        }

        /// <summary>
        /// 简历库
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpGet]
        public ActionResult ResumeStore(ICBCRMQueryFactory factory, MemberShip memberShip, string keyword, int? sex, long? degree, int? graduate, long? ismarry, long? driving, long? vehicle, long? sourceId, int? addtime, long? skilllevel, int? isback, long? id, int pageIndex = 1, int pageSize = 20)
        {
            // Uses the same listing with the state fixed to 2.
            return ResumeBase(factory, memberShip, keyword, sex, degree, graduate, ismarry, driving, vehicle, sourceId, addtime, skilllevel, isback, id, new List<int> { 2 }, "", pageIndex, pageSize);
        }

        #endregion

        /// <summary>
        /// The résumé lists: résumés not yet employees in one of the given states, filtered by the
        /// given criteria (keyword on the name, id on the post, addtime in days back), newest first, one page.
        /// </summary>
        [NonAction]
        private ActionResult ResumeBase(ICBCRMQueryFactory factory, MemberShip memberShip, string keyword, int? sex, long? degree, int? graduate, long? ismarry, long? driving, long? vehicle, long? sourceId, int? addtime, long? skilllevel, int? isback, long? id, List<int> states, string code, int pageIndex, int pageSize)
        {
            // Recycled résumés and those already marked as employees are always excluded. Each
            // criterion that has a value then adds one more condition to the same query.
            var list = factory.Create<Resume>().Where(r => r.InRecycleBin == false && r.IsEmployee == false);
            // A résumé passes when its State is one of the listed values; for example, states {3}
            // keeps only state 3.
            if (states != null && states.Count > 0) list = list.Where(r => r.State.In(states));
            // The keyword matches any part of the name, not only its start.
            if (!string.IsNullOrEmpty(keyword)) list = list.Where(r => r.Name.Contains(keyword));
            if (sex.HasValue) list = list.Where(r => r.Sex == sex);
            if (degree.HasValue) list = list.Where(r => r.Degree == degree);
            if (graduate.HasValue) list = list.Where(r => r.Graduate == graduate);
            if (ismarry.HasValue) list = list.Where(r => r.IsMarry == ismarry);
            if (driving.HasValue) list = list.Where(r => r.Driving == driving);
            if (vehicle.HasValue) list = list.Where(r => r.Vehicle == vehicle);
            if (sourceId.HasValue) list = list.Where(r => r.SourceId == sourceId);
            if (skilllevel.HasValue) list = list.Where(r => r.SkillLevel == skilllevel);
            // isback works as a flag: 1 keeps résumés with IsBack true, and any other value keeps
            // those with IsBack false. The bool is computed before the lambda, so the query
            // compares against a plain value.
            if (isback.HasValue) { var back = isback == 1; list = list.Where(r => r.IsBack == back); }
            // The id parameter filters on PostId, not on the résumé's own Id.
            if (id.HasValue) list = list.Where(r => r.PostId == id);
            // addtime counts whole days back from midnight today. With addtime 7, since is today
            // at 00:00 minus seven days, so résumés added on those seven days or today match;
            // addtime 0 keeps only today's.
            if (addtime.HasValue) { var since = DateTime.Today.AddDays(-addtime.Value); list = list.Where(r => r.AddTime >= since); }
            // Sorting by Id descending before paging gives each page a fixed order. The public
            // actions default pageIndex to 1 and pageSize to 20, and all three pass an empty code.
            return ToJson(true, "", code, list.OrderByDescending(r => r.Id).ToPagers(pageIndex, pageSize));
        }
    }
}
