/*
 * Provides the settings actions that clear database operation logs, read, list and delete
 * application log files on disk, and list, add and edit custom expando fields. Each action checks
 * authority through MemberShip, either by requiring a super admin who is not on a trial account or
 * by a numbered setting permission. Every action answers through ToJson with a success flag, a
 * message and optional data. The log-file actions resolve their folders with Server.MapPath, and
 * the field listing pages its query and adds a per-row edit flag while entities are serialized.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.Core.Collections;
using Brivenex.QDF.IDAL;
using Brivenex.QDF.LinqToHqlProvider;

namespace MELVABEX.Controllers
{
    public partial class SettingsController:BaseController
    {
        /// <summary>
        /// 清空操作日志
        /// </summary>
        [SysLogFilter("清空操作日志")]
        [HttpPost]
        public ActionResult ClearActionLogs(ICBCRMQueryFactory factory, MemberShip memberShip)
        {
            #region check authority

            // Only a super admin who is not on a trial account may clear the logs; anyone else
            // gets a failure result with null data.
            if (!memberShip.IsSuperAdmin || memberShip.Current.IsTryAccount)
            {
                return
                    ToJson(false, "没有权限",
                           "",
                           null);
            }

            #endregion

            int type = 0;
            // The first Delete targets Logs rows whose Type is 0. The second passes the unfiltered
            // Logs query, so every row is targeted whatever its Type, and SubmitChange runs after
            // both.
            var exsist = factory.Create<Logs>().Where(p => p.Type == type);
            factory.Repository.Delete(exsist);
            factory.Repository.Delete(factory.Create<Logs>());
            factory.Repository.SubmitChange();

            return
                ToJson(true, "操作成功",
                       "");
        }

        /// <summary>
        /// 应用程序日志
        /// </summary>
        /// <param name="memberShip"></param>
        /// <param name="logsName"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        [SysLogFilter("查看应用程序")]
        [HttpGet]
        public ActionResult APPLogs(MemberShip memberShip,string logsName, bool? db)
        {
            #region check authority

            // Viewing requires setting permission 9080101 through checkSettingAuth.
            if (!checkSettingAuth(memberShip, 9080101))
            {
                return
                    ToJson(false, "没有权限", "",
                           null);
            }

            #endregion

            var result = new StringBuilder(1024);

            var curDir = Server.MapPath("~/log_v5.0.4");

            var dir = new DirectoryInfo(curDir);
            // Takes the first file named exactly logsName + ".log", or whose name contains
            // logsName + "_Error". For example, logsName "app" matches "app.log" or
            // "x_app_Error.log".
            var fileInfo =
                dir.GetFiles()
                   .Where(p => p.Name == (logsName + ".log") || p.Name.Contains(logsName + @"_Error"))
                   .FirstOrDefault();

            if (fileInfo != null)
            {
                var fileName = fileInfo.FullName;
                // FileShare.ReadWrite lets the file be opened even while another handle keeps it
                // open for writing.
                var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                var fileData = new byte[fs.Length];
                fs.Read(fileData, 0, fileData.Length);
                fs.Close();
                // The raw bytes are treated as the system default code page and re-encoded to
                // UTF-8 before being decoded into the returned text.
                var utf8Data = Encoding.Convert(Encoding.Default, Encoding.UTF8, fileData);
                result.Append(Encoding.UTF8.GetString(utf8Data));
            }

            // All file names in the folder are returned, sorted by name in descending order, even
            // when no file matched. In that case content is an empty string.
            var filesList = dir.GetFiles().OrderByDescending(p => p.Name).Select(p => p.Name).ToList();
            var data = new
                           {
                               content = result.ToString(),
                               fileLogs = filesList
                           };

            return ToJson(true, "", "",
                           data);
        }

        /// <summary>
        /// 清空应用程序日志
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="memberShip"></param>
        /// <returns></returns>
        [SysLogFilter("清空应用程序日志")]
        public ActionResult ClearAppLogs(ICBCRMQueryFactory factory, MemberShip memberShip)
        {
            #region check authority

            if (!memberShip.IsSuperAdmin || memberShip.Current.IsTryAccount)
            {
                return
                    ToJson(false, "没有权限", "",
                           null);
            }
            #endregion

            string curDir = Server.MapPath("~/log_v5.0.4");
            // The second folder is optional; its files are added only when Directory.Exists
            // confirms it.
            string curDir2  = Server.MapPath("~/Script/App_Data/log_v5.0.2");

            var dir = new DirectoryInfo(curDir);

            FileInfo[] files = dir.GetFiles();
            if (Directory.Exists(curDir2))
            {
                var dir2 = new DirectoryInfo(curDir2);
                files = files.Concat(dir2.GetFiles()).ToArray();
            }
            for (var i = 0; i < files.Length; i++)
            {
                var file = files[i];
                // A failure on one file, such as a locked file, is swallowed so the loop goes on.
                // Success is reported even if some files remain.
                try
                {
                    file.Delete();
                }
                catch{ }
            }

            return ToJson(true, "日志数据已被清空!", "");
        }

        /// <summary>
        /// 删除应用程序日志
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="memberShip"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        [SysLogFilter("删除应用程序日志")]
        public ActionResult DelAppLogs(ICBCRMQueryFactory factory, MemberShip memberShip, string fileName)
        {
            #region check authority

            if (!memberShip.IsSuperAdmin || memberShip.Current.IsTryAccount)
            {
                return
                    ToJson(false, "没有权限", "",
                           null);
            }
            #endregion

            var curDir = Server.MapPath("~/log_v5.0.4");
            var curDir2 = Server.MapPath("~/Script/App_Data/log_v5.0.2");
            // Path.GetFileName drops any directory part of the request, so the name is combined
            // only under the two log folders.
            var safeName = Path.GetFileName(fileName);
            var filePath = Path.Combine(curDir, safeName);
            var now = DateTime.Now.Date;
            // The current log's name is today's date in yyyy-MM-dd form followed by .log. It is
            // compared with the raw fileName rather than safeName.
            var todayLog = now.ToString("yyyy-MM-dd") + ".log";
            try
            {
                if (fileName == todayLog)
                {
                    return ToJson(false, "当天日志不能删除", "");
                }

                if (System.IO.File.Exists(filePath))
                {
                    System.IO.File.Delete(filePath);
                }

                // The same name is also deleted from the second folder. A file missing from either
                // folder is skipped, so success is returned even if neither folder held it.
                filePath = Path.Combine(curDir2, safeName);
                if (System.IO.File.Exists(filePath))
                {
                    System.IO.File.Delete(filePath);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the Exists or Delete calls becomes a failure result, with the
                // exception message appended.
                return ToJson(false, "文件删除失败不存在这个文件" + ex.Message, "");
            }
            return ToJson(true, "文件已被删除", "");
        }


        /// <summary>
        /// 加载
        /// </summary>
        /// <param name="module"></param>
        /// <param name="factory"></param>
        /// <param name="curr"></param>
        /// <returns></returns>
        public ActionResult ExpandoField(string module, ICBCRMQueryFactory factory, MemberShip curr,
                                         int? page = 1, int? limit = 20)
        {
            #region check authority
            // Trial accounts, and users without permission 9201000, are refused.
            if (curr.Current.IsTryAccount
                || !curr.HasAuthorize(9201000, 0, AuthCheckBehavior.Return))
            {
                return
                    ToJson(false, "没有权限", "",
                           null);
            }
            #endregion

            IQueryable<ExpandoFields> exsist = factory.Create<ExpandoFields>();

            // When module is null or empty, fields of every module are listed.
            if (!string.IsNullOrEmpty(module))
            {
                exsist = exsist.Where(p => p.Module == module);
            }

            // Fields in the recycle bin are left out, and the ordered query is cut into one page
            // of limit items starting at page.
            var result = exsist
                .Where(p => p.InRecycleBin == false)
                .OrderBy(p => p.Tab)
                .OrderBy(p => p.Order)
                .ToPagers(page.Value, limit.Value);
            return ToJson(true, "", "", result,
                          ac =>
                          ac.OnParseEntity += (s, e) =>
                          {
                              // As each entity is serialized, its JSON gets EditExpandoField. The
                              // flag is true only when the user holds permission 9200003 and the
                              // field is neither a unique field nor a name field.
                              var field = e.Entity as ExpandoFields;
                              if (field != null && e.JObject != null)
                                  e.JObject["EditExpandoField"] = curr.HasAuthorize(9200003, 0, AuthCheckBehavior.Return) && !(field.IsUniqueField || field.IsNameField);
                          });
        }

        /// <summary>
        /// 新增自定义字段
        /// </summary>
        /// <param name="model"></param>
        /// <param name="memberShip"></param> 
        /// <param name="factory"></param> 
        /// <returns></returns>
        [SysLogFilter("新增自定义字段")]
        [HttpPost]
        public ActionResult AddExpandoField(ExpandoFields model, MemberShip memberShip, ICBCRMQueryFactory factory)
            {
                string rename = string.Empty;

                if (checkSettingAuth(memberShip, 9200002))
                {
                    // The string that Rename returns for "Name" is handed to RenderView together
                    // with the factory. Success is returned only after this authorised branch.
                    rename = model.Rename("Name", factory);

                    RenderView(factory, rename);
                }
                else
                {
                    return ToJson(false, "没有权限", "",
                               null);
                }

                return ToJson(true, "操作成功",
                              "");
        }

        /// <summary>
        /// 编辑自定义字段
        /// </summary>
        /// <param name="model"></param>
        /// <param name="id"></param>
        /// <param name="curr"></param>
        /// <returns></returns>
        [SysLogFilter("编辑自定义字段")]
        public ActionResult EditExpandoField(ExpandoFields model,long id, MemberShip curr)
        {
            // Edit rights need a non-trial account plus permission 9200003, checked against the
            // posted model's Id.
            bool auth = !curr.Current.IsTryAccount && curr.HasAuthorize(9200003, model.Id, AuthCheckBehavior.Return);

           // This method writes nothing itself. It echoes the posted model back only when
           // authorised and registers the EditExpandoField custom action carrying the auth flag.
           return ToJson(auth, auth ? "操作成功" : "",
                         "", auth ? model : null, ac => ac.RegCustomAction("EditExpandoField", auth) );
        }
    }

   
}
