/*
 * Work-report actions that soft-delete a report, add a comment to it and edit an existing comment.
 * Add and edit run the same sequence: load the parent report, optionally require that the current
 * user has read it, write the comment, stamp the report's latest-comment user and time, then call
 * SubmitChange. Whether the read check applies comes from getDailyReportConfig, which treats a
 * missing setting as "true". Every action answers through ToJson with a success flag, a message
 * and the same "增加点评" label.
 */
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using Brivenex.QDF.IDAL;
using NHibernate.Criterion;
using System.Web.Mvc;
using Newtonsoft.Json;
using Brivenex.QDF.Core;
using System.Data;
using NPOI.POIFS.FileSystem;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using System.Security.Cryptography;
namespace MELVABEX.Controllers
{
    public partial class OfficeController : BaseController
    {
        #region 工作报告
        /// <summary>
        /// 删除工作报告
        /// </summary>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [SysLogFilter("删除工作报告")]
        [IgnoreValidateFilter]
        public ActionResult DailyReportDelete(DailyReport model, MemberShip memberShip, long id)
        {

            // A null CommentTotal makes the comparison below false, so reports that were never
            // commented can be deleted.
            int? commentTotal = model.CommentTotal;
            if (commentTotal > 0)
            {
                return ToJson(false, "该报告已经有点评意见,不能删除", "增加点评");
            }
            // The authorization result decides both whether the update runs and which message is
            // returned.
            bool a = memberShip.HasAuthorize(4040004L, 0L, AuthCheckBehavior.Return);
            if (a)
            {
                // Deletion only sets the recycle-bin flag and saves it; the row itself stays.
                model.InRecycleBin = true;
                model.Update();
            }
            return ToJson(a, a ? "删除成功" : "删除失败", "增加点评");
        }

        /// <summary>
        /// 新增工作报告点评意见
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("新增工作报告点评意见")]
        public ActionResult DailyReportDetailAdd(ICBCRMQueryFactory factory, DailReportDetail model, MemberShip memberShip)
        {

            var Dailyreport = factory.Create<DailyReport>(false, null).FirstOrDefault(x => x.Id == model.DailyReportId);
            if (Dailyreport == null)
            {
                return ToJson(false, "该工作报告已经不存在", "增加点评");
            }
            Dictionary<string, string> config = getDailyReportConfig(factory.Repository); //获取配置信息                
            // Only the exact text "true" turns the read check on, and a missing setting also
            // counts as "true".
            bool flag = config[SettingConfigKeys.Daily_Comment_PushMessage] == "true";
            if (flag)
            {
                if (string.IsNullOrEmpty(Dailyreport.ReadedBy))
                {
                    return ToJson(false, "该工作报告还未被阅读,不能点评", "增加点评");
                }
                // The check passes when the user's id text appears anywhere inside the ReadedBy
                // string.
                if (Dailyreport.ReadedBy.IndexOf(memberShip.Current.Id.ToString()) == -1)
                {
                    return ToJson(false, "您还未阅读该工作报告,不能点评", "增加点评");
                }
            }
            // All comments of the report are loaded so that ParentId can be matched against them
            // in memory.
            var List = factory.Create<DailReportDetail>(false, null).Where(x => x.DailyReportId == model.DailyReportId).ToList();
            DailReportDetail current = List.Find(x => x.Id.Equals(model.ParentId));
            // When no loaded comment has an Id equal to ParentId, the model is saved as a new
            // comment stamped with the current user.
            if (current == null)
            {
                model.AddEmpId = memberShip.Current.Id;
                model.AddEmpName = memberShip.Current.Name;
                factory.Repository.Save(model, null, "");
            }
            else
            {
                // A matched comment is filled in only while its Content is empty; once it has
                // content, the request is refused.
                if (string.IsNullOrEmpty(current.Content))
                {
                    current.Content = model.Content;
                    current.FlowersEggNum = model.FlowersEggNum;
                    current.FlowersEgg = model.FlowersEgg;
                    factory.Repository.Update(current, "", null);
                }
                else
                {
                    return ToJson(false, "该点评已经不存在", "增加点评");
                }
            }
            // A null total is treated as 0, so the first comment gives 1, and a total of 3 becomes
            // 4; filling an empty comment also counts.
            if (!Dailyreport.CommentTotal.HasValue)
            {
                Dailyreport.CommentTotal = 0;
            }
            Dailyreport.CommentTotal = Dailyreport.CommentTotal + 1;
            Dailyreport.LatelyCommentBy = memberShip.Current.Id;
            Dailyreport.LatelyCommentDate = DateTime.Now;
            factory.Repository.Update(Dailyreport, "", null);
            factory.Repository.SubmitChange();

            return ToJson(true, "新增成功", "增加点评");
        }

        /// <summary>
        /// Fetches only the push-message setting and maps Name to Value; ToDictionary throws if two
        /// settings share a name.
        /// </summary>
        private Dictionary<string, string> getDailyReportConfig(ITranRepository Repository)
        {
            SettingConfigs config = new SettingConfigs();
            config.Repository = Repository;
            string str = SettingConfigKeys.Daily_Comment_PushMessage;
            Dictionary<string, string> list = config.Get(str).ToDictionary(c => c.Name, c => c.Value);
            if (!list.ContainsKey(SettingConfigKeys.Daily_Comment_PushMessage))
            {
                list[SettingConfigKeys.Daily_Comment_PushMessage] = "true";
            }
            return list;
        }


        /// <summary>
        /// 编辑工作报告点评意见
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("编辑工作报告点评意见")]
        public ActionResult DailyReportDetailUpdate(ICBCRMQueryFactory factory, MemberShip memberShip, DailReportDetail model, long id)
        {

            var Dailyreport = factory.Create<DailyReport>(false, null).FirstOrDefault(x => x.Id == model.DailyReportId);
            if (Dailyreport == null)
            {
                return ToJson(false, "该工作报告已经不存在", "增加点评");
            }
            Dictionary<string, string> config = getDailyReportConfig(factory.Repository); //获取配置信息  
            bool flag = config[SettingConfigKeys.Daily_Comment_PushMessage] == "true";
            if (flag)
            {
                if (string.IsNullOrEmpty(Dailyreport.ReadedBy))
                {
                    return ToJson(false, "该工作报告还未被阅读,不能点评", "增加点评");
                }
                if (Dailyreport.ReadedBy.IndexOf(memberShip.Current.Id.ToString()) == -1)
                {
                    return ToJson(false, "您还未阅读该工作报告,不能点评", "增加点评");
                }
            }
            // Unlike adding, editing saves the comment through model.Update() and leaves
            // CommentTotal unchanged.
            model.Update();
            int? s1 = Dailyreport.CommentTotal;
            int? s2 = Dailyreport.ReadedTotal;
            // Nullable equality holds when both totals are null; in that case ReadedTotal - 1
            // stays null. With both at 2, ReadedTotal becomes 1.
            if (s1 == s2)
            {
                Dailyreport.ReadedTotal = Dailyreport.ReadedTotal - 1;
            }
            Dailyreport.LatelyCommentBy = memberShip.Current.Id;
            Dailyreport.LatelyCommentDate = DateTime.Now;
            factory.Repository.Update(Dailyreport, "", null);
            factory.Repository.SubmitChange();
            // The response text is the same as the one used for adding.
            return ToJson(true, "新增成功", "增加点评");
        }

        #endregion

    }
}
