/*
 * Returns one employee archive with its family, education, work history and kinsfolk lists as
 * JSON, and soft-deletes an archive after a permission check. When no bound model carries an id,
 * the incoming id is read as a user id and resolved to an archive first.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using NHibernate.Criterion;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 人力资源
    /// </summary>
    public partial class HRController : BaseController
    {
        //**************************************员工档案*********************************************

        #region 员工档案详情        

        /// <summary>
        /// 员工档案详情
        /// </summary>
        [SysLogFilter("查看员工档案详情")]
        [HttpGet]
        public ActionResult ArchiveDetail(ICBCRMQueryFactory factory, EmployeeArchive model, long id)
        {
            if (model == null || model.Id == 0)
            {
                // Here id is a user id, and users in the recycle bin are ignored.
                var user = factory.Query<User>().Where(m => m.Id == id && !m.InRecycleBin).FirstOrDefault();

                if (user != null)
                {
                    var uid = user.Id;
                    // The archive is matched on DepartmentId equal to the user's id.
                    model = factory.Query<EmployeeArchive>()
                        .Where(m => m.DepartmentId == uid).FirstOrDefault();

                    if (model == null)
                    {
                        return ToJson(false, "无对应数据", "", null);
                    }

                    // Rebinding id to the archive id makes the child queries below key on the
                    // archive.
                    id = model.Id;
                }
            }

            if (model == null)
            {
                return ToJson(false, "无对应数据", "", null);
            }

            // The family list matches on ArchiveId, while the other three lists match on
            // EmployeeId, all with the same id.
            model.EmployeeFamily = factory.Query<EmployeeFamily>().Where(m => m.ArchiveId == id).ToList();
            model.EmployeeEducationHistory = factory.Query<EmployeeEducationHistory>().Where(m => m.EmployeeId == id).ToList();
            model.EmployeeWorkHistory = factory.Query<EmployeeWorkHistory>().Where(m => m.EmployeeId == id).ToList();
            model.EmployeeKinsfolk = factory.Query<EmployeeKinsfolk>().Where(m => m.EmployeeId == id).ToList();

            return ToJson(true, "", "", model);
        }

        #endregion

        #region 员工档案删除
        [SysLogFilter("删除员工档案")]
        [HttpGet]
        public ActionResult ArchiveDelete(ICBCRMQueryFactory factroy, EmployeeArchive model, long id, MemberShip memberShip)
        {
            var flag = memberShip.HasAuthorize(6050104, 0, AuthCheckBehavior.Return);
            if (flag)
            {
                // Sets InRecycleBin instead of deleting the row; an id with no match updates
                // nothing yet still reports success.
                factroy.NRepository.Update<EmployeeArchive>(a => new EmployeeArchive { InRecycleBin = true }, a => a.Id == id);
            }

            return ToJson(flag, flag ? "操作成功" : "无操作权限", "", null);
        }
        #endregion
    }
}
