/*
 * Serves the training-record screens as JSON: it supplies lookup lists, returns a filtered page of
 * records, adds records in a batch and deletes a single record. The list and lookup actions share
 * GetTrainPlanDictionaryData, which reads every training dictionary entry in one query so that
 * callers can split the result in memory by code. The add and delete actions check a permission
 * first and touch the repository only when that check passes.
 */
using MELVABEX.Utility;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.Core.Collections;
using Brivenex.QDF.LinqToHqlProvider;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Query = Brivenex.QDF.LinqToHqlProvider.QueryableExtension;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 人力资源
    /// </summary>
    public partial class HRController : BaseController
    {
        #region 培训记录
        /// <summary>
        /// 培训记录页面相关
        /// </summary>
        /// <param name="factory">查询工厂</param>
        /// <returns>是否成功，错误信息，部门集合（Id,Name），职务集合（Id,Name）</returns>
        [HttpGet]
        public ActionResult TrainPlanDictData(ICBCRMQueryFactory factory)
        {
            // One query brings back all five dictionary codes, and the Where calls below split
            // that single list by code, so each sub-list keeps the Sort order.
            var dicts = GetTrainPlanDictionaryData(factory);
            //性别
            var sex = dicts.Where(dic => dic.Code == DictionaryCode.TrainPlanSex);
            //培训类型
            var type = dicts.Where(dic => dic.Code == DictionaryCode.TrainPlanType);
            //层级
            var level = dicts.Where(dic => dic.Code == DictionaryCode.TrainGroupLevel);
            //参与度类型
            var participation = dicts.Where(dic => dic.Code == DictionaryCode.UserParticipationType);
            //选修，必修
            var isChoice = dicts.Where(dic => dic.Code == DictionaryCode.TrainPlaniIsChoice);
            //组织路径
            var groups = factory.Create<Group>().Where(o => o.InRecycleBin == false).Select(o => new { o.Id, o.Name }).ToList();
            //职务
            var posts = factory.Create<Post>().Where(o => o.InRecycleBin == false).Select(o => new { o.Id, o.Name }).ToList();
            // The property names of this anonymous object become the keys of the JSON data that
            // the page reads.
            var data = new
            {
                sex,
                type,
                level,
                participation,
                isChoice,
                groups,
                posts
            };
            return ToJson(true, "", "", data);
        }

        /// <summary>
        ///█培训记录列表█
        /// </summary>
        /// <param name="factory">查询工厂</param>
        /// <param name="memberShip">用户授权信息</param>
        /// <param name="tId">培训计划Id</param>
        /// <param name="keyword">关键词</param>
        /// <param name="pageIndex">当前页</param>
        /// <param name="pageSize">分页大小</param>
        /// <returns>成功与否，错误信息，培训记录列表信息</returns>
        [HttpGet]
        [SysLogFilter("查看培训记录")]
        public ActionResult TrainRecord(ICBCRMQueryFactory factory, MemberShip memberShip, long? tId, string keyword, int pageIndex = 1, int pageSize = 20)
        {
            // The query below is built with this metadata object, unlike the plain queries later
            // in this action.
            var meta = new DataAuthAdapterMetaData(6040200L);
            var query = factory.Create<TrainedRecord>(true, meta)
                .Fetch(o => o.TrainingProgram)
                .Where(o => o.InRecycleBin == false);

            //根据培训计划Id
            if (tId > 0 && tId != null)
            {
                // The filter only applies when tId has a positive value; a null or zero tId fails
                // the check, so records of every program are kept.
                query = query.Where(o => o.TrainingProgram.Id == tId);
            }

            //关键词
            if (!string.IsNullOrEmpty(keyword))
            {
                // This is a substring match on the program subject; an empty or null keyword adds
                // no filter.
                query = query.Where(o => o.TrainingProgram.Subject.Contains(keyword));
            }

            // The page is cut after all filters and sorted by descending Id, so with pageIndex 2
            // and pageSize 20 it holds the 21st to 40th newest matching records.
            IPagers<TrainedRecord> record = query.OrderByDescending(o => o.Id).ToPagers(pageIndex, pageSize);//培训记录集合

            var users = factory.Create<User>().ToList();//工号
            var dicts = GetTrainPlanDictionaryData(factory);//字典
            var plan = factory.Create<TrainedRecord>().Where(o => o.InRecycleBin == false).ToList();//培训计划
            return ToJson(true, "", "", record, delegate(SysActionResult msg)
            {
                // The callback replaces the response data with a dictionary, so the client gets
                // the page together with the user list and the dictionary entries under separate
                // keys.
                msg.Data = new Dictionary<string, object> { { "record", record }, { "users", users }, { "dicts", dicts } };
            });
        }

        /// <summary>
        /// ☆☆培训记录增加☆☆
        /// </summary>
        /// <param name="factory">查询工厂</param>
        /// <param name="TrainRecord">培训记录实体集合</param>
        /// <param name="memberShip">用户授权信息</param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult TrainRecordAdd(ICBCRMQueryFactory factory, List<TrainedRecord> TrainRecord, MemberShip memberShip) {
            // The result is used as a flag; when it is false nothing is saved and the response
            // carries NOAUTHMESSAGE.
            var check = memberShip.HasAuthorize(6040102L, 0L, AuthCheckBehavior.Return);
            if (check && TrainRecord != null)
            {
                // The whole batch is tied to the training program of its first record.
                var trainplanid = TrainRecord[0].TrainingProgram.Id;
                var trainpaln = factory.Create<TrainingProgram>().Where(o => o.Id == trainplanid).First();
                foreach (var p in TrainRecord)
                {
                    // Only records with Id 0 are saved, so rows that already exist can be posted
                    // again without being duplicated.
                    if (p.Id == 0) {
                        // Each new record gets the loaded program entity in place of the bound
                        // one, which carries only an Id.
                        p.TrainingProgram = trainpaln;
                        factory.Repository.Save(p);
                    }
                }
                // A single commit follows the loop, so all new records are submitted together.
                factory.Repository.SubmitChange();
            }
            return ToJson(check, check ? "添加成功" : NOAUTHMESSAGE, "", null);
        }

        /// <summary>
        /// ★★删除培训记录★★
        /// </summary>
        /// <param name="model">模型实体绑定</param>
        /// <param name="memberShip">用户授权信息</param>
        /// <param name="id">培训记录Id</param>
        /// <returns></returns>
        [IgnoreValidateFilter]
        [SysLogFilter("删除培训记录")]
        [HttpPost]
        public ActionResult TrainRecordDel(TrainedRecord model, MemberShip memberShip, long id)
        {
            var check = memberShip.HasAuthorize(6040104L, 0L, AuthCheckBehavior.Return);
            if (check)
            {
                // The model is filled by model binding, and Delete is reached only when the
                // permission check passes.
                model.Delete();
            }
            return ToJson(check, check ? "删除成功" : NOAUTHMESSAGE, "", null);
        }

        /// <summary>The dictionary entries of the training pages, by their codes.</summary>
        private List<DictionaryData> GetTrainPlanDictionaryData(ICBCRMQueryFactory factory)
        {
            var codes = new[] { DictionaryCode.TrainPlanSex, DictionaryCode.TrainPlanType, DictionaryCode.TrainGroupLevel, DictionaryCode.UserParticipationType, DictionaryCode.TrainPlaniIsChoice };
            // Entries in the recycle bin are skipped, and the list is sorted by Sort before
            // callers split it by code.
            return factory.Create<DictionaryData>().Where(d => d.InRecycleBin == false && d.Code.In(codes)).OrderBy(d => d.Sort).ToList();
        }
        #endregion
    }
}
