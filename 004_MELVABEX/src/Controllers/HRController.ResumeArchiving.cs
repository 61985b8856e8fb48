/*
 * Handles HR requests: a permission-gated edit of a training record, an empty labor view, a paged
 * search of resumes that are neither recycled nor already employees, and dictionary entries
 * grouped by type for the archive form. The CbType enum below supplies the integer codes those
 * groups match on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brivenex.QDF.LinqToHqlProvider;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Utils;
using MELVABEX.Models;
using System.Data.SqlClient;
using System.Data;
using MELVABEX.Models.Entity;
using System.IO;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 人力资源处理器
    /// </summary>
    public partial class HRController : BaseController
    {
        #region 员工培训
        [AcceptVerbs(HttpVerbs.Post)]
        [SysLogFilter("编辑培训记录")]
        public ActionResult TrainRecordUpdate(ICBCRMQueryFactory factory, TrainedRecord model, MemberShip memberShip, long id)
        {
            // The update runs only when the caller holds this permission; otherwise nothing is
            // saved and a false flag returns with the failure message.
            var flag = memberShip.HasAuthorize(6040103L);
            if (flag)
            {
                // Replaces the posted program with the one loaded by the same Id, so the record is
                // saved against a stored program.
                model.TrainingProgram = factory.Create<TrainingProgram>().First(a => a.Id == model.TrainingProgram.Id);
                model.Update();
            }

            return ToJson(flag, flag ? null : "编辑培训记录失败！");
        } 
        #endregion

        [HttpGet]
        [SysLogFilter("查看员工关系")]
        public ActionResult Labor()
        {
            return ToJson();
        }

        [HttpGet]
        [SysLogFilter("关联员工简历")]
        public ActionResult ArchiveResume(ICBCRMQueryFactory factory,  string keyword, int pageIndex = 1, int pageSize = 10)
        {
            // Only resumes outside the recycle bin and not yet marked as employees are offered for
            // linking.
            IQueryable<Resume> list = factory.Create<Resume>().Where(a => a.InRecycleBin == false && a.IsEmployee == false);

            // A null or empty keyword skips the name filter.
            if (!string.IsNullOrEmpty(keyword))
            {
                list = list.Where(a => a.Name.Contains(keyword));
            }
            // Sorting by descending Id before paging keeps page contents in a fixed order, newest
            // rows first.
            var result = list.OrderByDescending(a => a.Id).ToPagers(pageIndex, pageSize);
            var post = factory.Create<RecruitPost>().ToList();

            return ToJson(true, null, null, result, null);

        }

        /// <summary>
        /// This attribute still applies to the method below, since the region directive between
        /// them is not code.
        /// </summary>
        [HttpGet]
        #region 一键转档  
        
        public ActionResult ArchiveGetDictionary(ICBCRMQueryFactory factory)
        {
            // Dictionary rows are loaded once and split in memory by type.
            var dic = factory.Create<DictionaryData>().ToList();
            var Education = dic.Where(a => a.Type == (int)CbType.教育程度) as IEnumerable<DictionaryData>;
            var JobStatus = dic.Where(a => a.Type == (int)CbType.求职状态) as IEnumerable<DictionaryData>;
            var Nation = dic.Where(a => a.Type == (int)CbType.民族) as IEnumerable<DictionaryData>;
            var ProposedPosition = dic.Where(a => a.Type == (int)CbType.拟任职务) as IEnumerable<DictionaryData>;
            var Political = dic.Where(a => a.Type == (int)CbType.政治面貌) as IEnumerable<DictionaryData>;
            var WorkStatus = dic.Where(a => a.Type == (int)CbType.工作状态) as IEnumerable<DictionaryData>;
            var DegreeType = dic.Where(a => a.Type == (int)CbType.文化程度) as IEnumerable<DictionaryData>;
            var EmployeeCategory = dic.Where(a => a.Type == (int)CbType.员工类别) as IEnumerable<DictionaryData>;
            var PositionCategory = dic.Where(a => a.Type == (int)CbType.职务分类) as IEnumerable<DictionaryData>;
            var EmployeeStatus = dic.Where(a => a.Type == (int)CbType.员工状态) as IEnumerable<DictionaryData>;
            return ToJson(true, "", null, new
            {
                Education,
                JobStatus,
                Nation,
                ProposedPosition,
                Political,
                WorkStatus,
                DegreeType,
                EmployeeCategory,
                PositionCategory, 
                EmployeeStatus
            });
        }
        #endregion

    }
}

namespace MELVABEX.Controllers
{
    /// <summary>The dictionary types the archive form reads (DictionaryData.Type).</summary>
    public enum CbType
    {
        /// <summary>
        /// Members take 0 through 9 in declaration order and are compared as ints with
        /// DictionaryData.Type, so 教育程度 is 0 and 员工状态 is 9; reordering remaps stored rows.
        /// </summary>
        教育程度,
        求职状态,
        民族,
        拟任职务,
        政治面貌,
        工作状态,
        文化程度,
        员工类别,
        职务分类,
        员工状态
    }
}
