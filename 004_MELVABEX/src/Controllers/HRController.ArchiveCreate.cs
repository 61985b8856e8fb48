/*
 * Adds an employee archive from a POST request. It checks the caller's permission, rejects a file
 * number that is already in use, and saves the archive together with its family and kinsfolk rows.
 * It then links any chosen resume to the archive and finishes with SubmitChange. The family and
 * kinsfolk rows are saved before the archive and then re-saved through the other repository once
 * the archive id is known.
 */
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using System.Web.UI;
using MELVABEX.Utility;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace MELVABEX.Controllers
{
    public partial class HRController : BaseController
    {
        #region 员工档案CRUD
        /// <summary>
        /// 新增员工档案
        /// </summary>
        [HttpPost]
        [SysLogFilter("新增员工档案")]
        [ValidateInput(false)]
        public ActionResult ArchiveAdd(ICBCRMQueryFactory factory, EmployeeArchive model, MemberShip memberShip)
        {
            // With the Return behavior the check yields a bool rather than rejecting the request.
            var faImprtPower = memberShip.HasAuthorize(6050102L, 0L, Utils.AuthCheckBehavior.Return);//ajax调用检查权限

            if (!faImprtPower)
            {
                // Here faImprtPower is false, so the reply is false with the second message, which
                // says an import request must still be submitted.
                return ToJson(faImprtPower, faImprtPower ? "添加成功" : "添加成功！你的权限不能直接产生一条员工档案，你还需要提交导入申请！");
            }

            // The lookup runs through a data-authorization-filtered query, and any match stops the
            // add before anything is saved.
            var existing = factory.Create<EmployeeArchive>(true, new DataAuthAdapterMetaData(6060101L, "DATA_AUTH_KEY", ""))
                .Where(e => e.FileNumber == model.FileNumber)
                .FirstOrDefault();
            if (existing != null)
            {
                return ToJson(false, "档案编号已存在");
            }

            // The resume link is set afterwards from ResumeId, not through this reference.
            model.Resume = null;
            // The rows the archive lists are stored before it (its save refuses unsaved ones) and keyed to it below.
            foreach (var item in (model.EmployeeFamily ?? new EmployeeFamily[0]).Cast<object>().Concat(model.EmployeeKinsfolk ?? new EmployeeKinsfolk[0]))
                factory.NRepository.Save(item);
            factory.NRepository.Save(model);

            // Family rows are keyed to the archive through ArchiveId, while kinsfolk rows use
            // EmployeeId.
            if (model.EmployeeFamily != null)
            {
                foreach (var item in model.EmployeeFamily)
                {
                    item.ArchiveId = model.Id;
                    factory.Repository.Save(item, null, "");
                }
            }
            if (model.EmployeeKinsfolk != null)
            {
                foreach (var item in model.EmployeeKinsfolk)
                {
                    item.EmployeeId = model.Id;
                    factory.Repository.Save(item, null, "");
                }
            }

            // Any resume already holding this archive id is detached first, so only the chosen
            // resume ends up pointing at this archive.
            if (model.ResumeId != null)
            {
                var id = model.Id;
                var oldPerson = factory.Create<Resume>(false, null)
                    .Where(e => e.EmployeeId == id)
                    .FirstOrDefault();
                if (oldPerson != null)
                {
                    oldPerson.EmployeeId = null;
                    oldPerson.FileNumber = "";
                    oldPerson.IsEmployee = false;
                    factory.Repository.Update(oldPerson, "", null);
                }

                var rid = model.ResumeId;
                var person = factory.Create<Resume>(false, null)
                    .Where(e => (long?)e.Id == rid)
                    .FirstOrDefault();
                // If ResumeId matches no resume, the archive is still kept without a link.
                if (person != null)
                {
                    person.IsEmployee = true;
                    person.EmployeeId = model.Id;
                    person.FileNumber = model.FileNumber;
                    factory.Repository.Update(person, "", null);
                }
            }

            factory.Repository.SubmitChange();

            // Unauthorized callers returned earlier, so this always replies true with "添加成功".
            return ToJson(faImprtPower, faImprtPower ? "添加成功" : "添加成功！你的权限不能直接产生一条员工档案，你还需要提交导入申请！");
        }
        #endregion
    }
}
