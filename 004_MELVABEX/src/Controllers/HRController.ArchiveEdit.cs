/*
 * Updates an employee archive from a posted form, but only after a permission check. The archive's
 * family and emergency-contact rows are replaced wholesale: the stored ones are deleted and
 * flushed, then the posted lists are saved with their key set to id. A status of 2 or 3 clears
 * IsReviewed on a matched User. A posted ResumeId moves the resume link to the chosen resume. The
 * archive update and all queued saves are flushed together at the end, and the outcome is returned
 * as JSON.
 */
using MELVABEX.Models.Entity;
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    public partial class HRController : BaseController
    {
        /// <summary>
        /// 编辑员工档案
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [MELVABEX.Utils.SysLogFilter("编辑员工档案"), HttpPost]
        [ValidateInput(false)]
        public ActionResult ArchiveUpdate(ICBCRMQueryFactory factory, EmployeeArchive model, long id, MemberShip memberShip)
        {
            // AuthCheckBehavior.Return makes the check yield a bool rather than act itself; when
            // it is false nothing is touched and only the failure reply is sent.
            var result = memberShip.HasAuthorize(6050103, 0L, AuthCheckBehavior.Return);
            if (result)
            {

                //获取全部家庭成员数据并删除
                var FamilyDatalist = factory.Create<EmployeeFamily>()
                                            .Where(ef => ef.ArchiveId == id).ToList();
                foreach (EmployeeFamily family in FamilyDatalist)
                {
                    factory.Repository.Delete(family, "", null);
                }
                // The deletions are flushed on their own before any posted row is queued, so the
                // old set leaves the store first.
                factory.Repository.SubmitChange();

                // A null list leaves the archive with no family rows, because the stored ones are
                // already gone.
                if (model.EmployeeFamily != null)
                {
                    //重建家庭成员数据
                    foreach (EmployeeFamily family in model.EmployeeFamily)
                    {
                        // Each posted row is tied to the route id, whatever archive id it arrived
                        // with.
                        family.ArchiveId = id;
                        factory.Repository.Save(family, null, "");
                    }
                }

                //获取全部紧急联系人数据并删除
                var KinsfolkDatalist = factory.Create<EmployeeKinsfolk>()
                                              .Where(k => k.EmployeeId == id).ToList();
                foreach (EmployeeKinsfolk kinsfolk in KinsfolkDatalist)
                {
                    factory.Repository.Delete(kinsfolk, "", null);
                }
                factory.Repository.SubmitChange();

                if (model.EmployeeKinsfolk != null)
                {
                    //重建紧急联系人数据
                    foreach (EmployeeKinsfolk kinsfolk in model.EmployeeKinsfolk)
                    {
                        kinsfolk.EmployeeId = id;
                        factory.Repository.Save(kinsfolk, null, "");
                    }
                }

                int? status = model.Status;
                if (status == 2 || status == 3)
                {
                    // The lookup matches User.Id against the archive's DepartmentId.
                    var user = factory.Create<User>().FirstOrDefault(o => o.Id == model.DepartmentId);
                    if (user != null)
                    {
                        user.IsReviewed = false;
                        factory.Repository.Update(user, "", null);
                    }
                }

                //获取档案所属简历
                if (model.ResumeId != null)
                {
                    // The first resume pointing at this id is unlinked before the chosen one is
                    // linked.
                    Resume oldResume = factory.Create<Resume>().FirstOrDefault(r => r.EmployeeId == id);
                    if (oldResume != null)
                    {
                        //删除简历和 员工 联系关系
                        oldResume.EmployeeId = null;
                        oldResume.EmployeeName = "";
                        oldResume.IsArchived = false;
                        factory.Repository.Update(oldResume, "", null);
                    }

                    long? rid = model.ResumeId;
                    Resume resume = factory.Create<Resume>().FirstOrDefault(r => r.Id == rid);
                    // The update is skipped when the chosen resume already carries this archive's
                    // Id and Name.
                    if (resume != null && (resume.EmployeeId != model.Id || resume.EmployeeName != model.Name))
                    {
                        //简历附加档案的id
                        resume.IsArchived = true;
                        resume.EmployeeId = model.Id;
                        resume.EmployeeName = model.Name;
                        factory.Repository.Update(resume, "", null);
                    }
                }
                factory.Repository.Update(model);
                // One flush covers the archive, the re-inserts, the user update and the resume changes.
                factory.Repository.SubmitChange();
            }
            // The same flag picks the success or failure message key for the reply.
            return ToJson(result, result ? "SuccessMessage" : "FailureMessage", "ResultTitle", null, null);
        }
    }
}
