/*
 * Scheduled maintenance handlers that seed reference data and prune old records, all static with a
 * sender-and-argument signature. The two seeding handlers take their repository from the
 * InitTaskArgs argument and commit with SubmitChange. The two pruning handlers open their own
 * repository through MELVABEXAppContext, read their settings from Golbal.GConfig, and log failures
 * instead of rethrowing them. The certificate check only forwards to MELVABEXAppContext.
 */
using MELVABEX.Utility;
using System.Web.Mvc;
using Newtonsoft.Json;
using Common.Logging;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Web.Configuration;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Linq;
using System.Data.OleDb;
using System.Data;
using Brivenex.QDF.IDAL;
using NPOI.HSSF.UserModel;
using NPOI.HPSF;
using NPOI.SS.UserModel;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using System.Net.Http.Headers;

namespace MELVABEX.Controllers
{
    public partial class BaseController : Controller
    {
        #region SmsInterfaceUpdate （定时任务）


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SmsInterfaceUpdate(Object sender, InitTaskArgs e)
        {
            ITranRepository repository = e.Repository;
            // Each name's position fixes the Channel of its row (index plus one), and the number
            // of names is the number of rows the table is expected to hold.
            string[] names = new string[] { "新 人 加 入 提 示", "讨 论 区 签 到", "讨 论 区 发 帖", "体验课砍价", "助 力 砍 价" };
            int num = names.Length;
            int count = repository.Queryable<MELVABEX.Models.Entity.MessageInterface>("").Count();
            // The table is rebuilt only when it holds fewer rows than there are names; otherwise
            // only the Code "5" row is renamed.
            if (count < num)
            {
                List<MessageInterface> sourceList = repository.Queryable<MessageInterface>("").OrderBy(s => s.Channel).ToList();
                // Records whether any existing row already uses Channel 1; when none does, the row
                // that ends up at Channel 2 is enabled, whether it is reused or newly created.
                bool flag = sourceList.Exists(s => s.Channel == 1);
                for (int i = 0; i < num; i++)
                {
                    // Existing rows are reused in Channel order and renumbered; e.g. three rows
                    // with Channels 2, 3 and 7 become 1, 2 and 3, and new rows are created for
                    // Channels 4 and 5.
                    if (sourceList.Count > (i))
                    {
                        MessageInterface item = sourceList[i];
                        item.Channel = i + 1;
                        item.Name = names[i];
                        if (!flag && i == 1)
                        {
                            item.IsEnable = true;
                        }
                        repository.Update(item, "", null);
                        continue;
                    }
                    MessageInterface entity = new MessageInterface();
                    entity.Channel = i + 1;
                    entity.Name = names[i];
                    if (!flag && i == 1)
                    {
                        entity.IsEnable = true;
                    }
                    repository.Save(entity, null, "");
                }
                // The loop's updates and inserts are committed together here.
                repository.SubmitChange();
            }
            else
            {
                // With a full table, only the row whose Code is "5" gets the last name, and
                // nothing happens if no such row exists.
                MessageInterface entity = repository.Queryable<MessageInterface>("").Where(s => s.Code == "5").FirstOrDefault();
                if (entity != null)
                {
                    entity.Name = names[4];
                    repository.Update(entity, "", null);
                    repository.Update(entity, "", null);
                }
            }
        }


        #endregion

        #region CatalogInit 初始化文章分类(定时任务)
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ArticleTypeInit(object sender, object e)
        {
            // The cast throws if the argument is not an InitTaskArgs.
            var repository = ((InitTaskArgs)e).Repository;
            var articleType = repository.Queryable<ArticlesType>().ToList();
            List<string> articleNames = new List<string>();
            articleNames.Add("文章库");
            articleNames.Add("讨论区文章库");
            articleNames.Add("学员文章库");
            int sort = 0;
            foreach (var name in articleNames)
            {
                // Only top-level categories (ParentId 0) with an exact name match count as
                // existing.
                var article = articleType.Where(s => s.ParentId == 0 && s.Name == name).FirstOrDefault();
                if (article != null)
                {
                    // Categories already marked as system are left untouched; others are only
                    // flagged and keep their current Sort.
                    if (article.IsSystem)
                    {
                        continue;
                    }
                    article.IsSystem = true;
                    repository.Update(article);
                }
                else
                {
                    article = new ArticlesType();
                    article.Name = name;
                    article.IsSystem = true;
                    // Sort counts only newly created categories, so if the first name exists and
                    // the other two do not, they get Sort 0 and 1.
                    article.Sort = sort;
                    article.ParentId = 0;
                    sort++;
                    repository.Save(article);
                }
            }
            repository.SubmitChange();
        }
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void LicenseCertCheck(object sender, object e)
        {
            MELVABEXAppContext.UpdateCACheck();
        }



        #region 定时任务移除app日志超过保留天数的数据
        /// <summary>
        /// 定时任务移除app日志超过保留天数的数据，未配置时默认保留最近30天数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RemoveSysLog(object sender, object e)
        {
            try
            {
                SiteGolbal golbal = Golbal.GConfig;
                int type = 30;
                // A value of zero means unset, so retention falls back to 30 days.
                if (golbal.AppLogRetainTime != 0)
                {
                    type = golbal.AppLogRetainTime;
                }
                // The cutoff is midnight today minus the retention days; with 7, a run at any hour
                // today removes entries dated before midnight seven days ago and keeps that whole
                // day.
                DateTime begindate = DateTime.Now.Date.AddDays(-type);
                var repository = MELVABEXAppContext.GetIRepository();
                var list = repository.Queryable<MELVABEX.Models.Entity.Logs>().Where(p => p.LogDate < begindate);
                repository.Delete(list);

                log.Info("定时任务移除app日志过期数据,清除成功");
            }
            catch (Exception ex)
            {
                // The exception is logged and stops here, so the handler always returns normally.
                MELVABEXAppContext.log.Error("定时任务清除app日志超过3天的数据", ex);
            }
        }
        #endregion

        #region 定时移除用户访问记录，只保留本月的数据
        /// <summary>
        /// 开启清理且当天未超过配置日期时，移除本月之前的用户访问记录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RemoveUserTrack(object sender, object e)
        {
            try
            {
                SiteGolbal golbal = Golbal.GConfig;
                var nowDay = DateTime.Now.Day;
                // HeadquartersTime is the last day of the month on which cleanup runs; with 5,
                // runs on days 1 through 5 do the work and later runs return at once.
                if (!golbal.IsClearUserTrack || golbal.HeadquartersTime < nowDay)
                {
                    return;
                }
                var nowTime = DateTime.Now.Date;
                // The first day of the current month minus one second.
                DateTime endTime = new DateTime(nowTime.Year, nowTime.Month, 1).AddSeconds(-1);//上月最后一秒
                var repository = MELVABEXAppContext.GetIRepository();
                // Everything up to that second is deleted, which leaves only the current month's
                // records.
                var list = repository.Queryable<MELVABEX.Models.Entity.UserTrack>().Where(p => p.AddTime <= endTime);
                repository.Delete(list);

                log.Info("定时移除用户访问记录");
            }
            catch (Exception ex)
            {
                // As in RemoveSysLog, the failure is logged rather than rethrown.
                MELVABEXAppContext.log.Error("定时移除用户访问记录", ex);
            }
        }
        #endregion
    }
}
