/*
 * Controller actions for a tools area. The workbench and import pages send back permission flags,
 * and the workbench also counts leaders by job. Exported files under the /ExportFile folder are
 * packed into a zip by ZipExportFile and handed out by DownloadExportFile, which deletes each file
 * once it is read. Both actions resolve every requested name through IsInsideFolder before
 * touching disk. Posted HTML tables become Excel downloads, and sent SMS records are returned a
 * page at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.Core.Collections;
using Brivenex.QDF.LinqToHqlProvider;
using System.IO;
using System.Data;
using Brivenex.QDF.Core;
using MELVABEX.Utility;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 工具箱
    /// </summary>
    public partial class ToolsController : BaseController
    {

        /// <summary>
        /// 工具工作台
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SysLogFilter("查看工具工作台")]
        public ActionResult Index(MemberShip memberShip, ICBCRMQueryFactory factory)
        {
            // Each flag is the result of one fixed HasAuthorize code checked with
            // AuthCheckBehavior.Return; the flags go out as the data of the response, and the
            // lambda below fills msource with the leader counts.
            var data = new
            {
                CanImport = memberShip.HasAuthorize(9902000,0,AuthCheckBehavior.Return),
                CanMessage = memberShip.HasAuthorize(9905000,0,AuthCheckBehavior.Return),
                CanEMail = memberShip.HasAuthorize(9903001,0,AuthCheckBehavior.Return),
                CanSms = memberShip.HasAuthorize(9903002, 0, AuthCheckBehavior.Return),
            };
            return ToJson2(true, "", "获取信息成功", data, msource =>
            {
                //业务在职划分业务负责人16岗
                DictionaryData gangWei = Dictionary.GetDictionaryByID(DictionaryClass.GANGWEI);
                // The filter below reads business_job.Code, so this lookup must find a child entry
                // with that code.
                DictionaryData business_job = gangWei.Child.FirstOrDefault(program => program.Code == BusinessPost.OnBPPost_YEWUFUZEREN);
                //工会在职划分基层主席17岗
                DictionaryData umonjobs = Dictionary.GetDictionaryByID(DictionaryClass.GANGWEI);
                DictionaryData umon_job = umonjobs.Child.FirstOrDefault(program => program.Code == GonghuiOnJob.GonghuiOnJob_KOUNEI_FUZE);

                var join = factory.Create<MemberJobInfo>(false);
                var memberGrade = factory.Create<MemberGrade>(false);
                // The formal-status entry is fetched through a data-auth adapter; only members
                // whose StatusId equals its Id are counted.
                var memberStatus = factory.Create<DictionaryData>(false, new DataAuthAdapterMetaData(902000, "", "")).Where(p => p.Code == DictionaryClass.RENYUANZHUANGTAI_ZHENGSHI).FirstOrDefault();
                // An inner join of job rows with member grades on MemberId, which yields one row
                // per matching job record, so a member with two qualifying job rows is counted
                // twice.
                var join_member = from j in @join.Where(e => e.IsChief == "0" && e.State == "0" && (e.JobId != long.MinValue))
                                  join m in memberGrade on j.MemberId equals m.Id
                                  select new
                                  {
                                      m.Id,
                                      m.Name,
                                      m.GonghuiOnJob,
                                      m.BusinessOnJob,
                                      j.JobId,
                                      m.StatusId
                                  };
                // BusinessOnJob is a comma-separated list, and the match is on a whole token
                // ignoring case: with code "B", the value "A,b" matches but "AB" does not. Rows
                // also need a nonzero JobId and the formal status.
                var business_charge_tmp = join_member.Where(e => e.BusinessOnJob.Split(new char[] { ','}).Contains(business_job.Code, StringComparer.OrdinalIgnoreCase)&& e.JobId.Value != 0 && e.StatusId == memberStatus.Id);
               
             
                // The same rule as above, applied to the union field GonghuiOnJob and the union
                // leader code.
                var umon_charge_tmp = join_member.Where(e => e.GonghuiOnJob.Split(new char[] { ','}).Contains(umon_job.Code, StringComparer.OrdinalIgnoreCase)&& e.JobId.Value != 0 && e.StatusId == memberStatus.Id);


                // The projected rows are filtered by JobId below, so the result of jieGuo must
                // expose JobId.
                var business_charge = business_charge_tmp.Select(e => MemberServiceClassHelper.jieGuo(e.Id, e.Name, e.BusinessOnJob, e.GonghuiOnJob, e.JobId));
                var umon_charge = umon_charge_tmp.Select(e => MemberServiceClassHelper.jieGuo(e.Id, e.Name, e.BusinessOnJob, e.GonghuiOnJob, e.JobId));
                // The queries run lazily, so each Count below enumerates its query again: ten
                // separate evaluations. Each count keeps only rows with one fixed JobId and is
                // stored as a string.
                NameValueCollection retData = new NameValueCollection()
                {
                    {"businessCharegeCount",business_charge.Where(e=>e.JobId==753).Count().ToString()},
                    {"businessCharegeLineCount",business_charge.Where(e=>e.JobId==754).Count().ToString()},
                    {"businessCharegeTeamCount",business_charge.Where(e=>e.JobId==755).Count().ToString()},
                    {"businessCharegeCommissionerCount",business_charge.Where(e=>e.JobId==756).Count().ToString()},
                    {"businessCharegeUserCount",business_charge.Where(e=>e.JobId==757).Count().ToString()},
                    {"umonCharegeCount",umon_charge.Where(e=>e.JobId==765).Count().ToString()},
                    {"umonCharegeLineCount",umon_charge.Where(e=>e.JobId==766).Count().ToString()},
                    {"umonCharegeTeamCount",umon_charge.Where(e=>e.JobId==767).Count().ToString()},
                    {"umonCharegeCommissionerCount",umon_charge.Where(e=>e.JobId==768).Count().ToString()},
                    {"umonCharegeUserCount",umon_charge.Where(e=>e.JobId==769).Count().ToString()}
                };
                msource.Code = "0"; msource.Message = "获取数量成功"; msource.Data = retData;
            });

        }

        /// <summary>
        /// 导入工具页面
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult Import(MemberShip memberShip, ICBCRMQueryFactory factory)
        {
            // Only permission flags are computed here, wrapped under Auth in the response; no data
            // is queried.
            var data = new
            {
                HasAllAuth = memberShip.HasAuthorize(931, 0, AuthCheckBehavior.Return),
                HasMemberAuth = memberShip.HasAuthorize(9902201, 0, AuthCheckBehavior.Return),
                HasPersonAuth = memberShip.HasAuthorize(9902301, 0, AuthCheckBehavior.Return),
            };
            return ToJson(true, "", "获取信息成功", new { Auth = data }, _ => { });
        }

        /// <summary>
        /// 导出（压缩）文件处理
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SysLogFilter("打包导出文件")]
        public ActionResult ZipExportFile(MemberShip memberShip, List<string> fileList, string exportType)
        {
            // The export type is checked before the file list, so a call missing both reports only
            // the type error.
            if (String.IsNullOrEmpty(exportType))
            {
                return ToJson(false, "导出文件类型不能为空", "获取信息成功");
            }
            #region 验证文件列表，并过滤不显示的文件名数据
            if (fileList == null || fileList.Count == 0)
            {
                return ToJson(false, "压缩文件列表为空", "获取信息成功");
            }
            // Duplicates are dropped and any name containing "./" is removed, so "../a.xls" is
            // rejected while "a.xls" stays; containment is checked again for each file when
            // zipping.
            fileList = fileList.Distinct().Where(p => !p.Contains("./")).ToList();
            if (fileList.Count == 0)
            {
                return ToJson(false, "没有需要压缩的文件", "获取信息成功");
            }
            #endregion
            #region 设置需压缩的文件存放目录
            string savePath = "";
            string zipFileName = AppConfigHelper.ZipFileBeforeName;
            // Only the file export type maps to a folder; any other value returns an error before
            // an archive is created.
            switch (exportType)
            {
                case StringDefine.EXPORT_FILE_TYPE_FILE:
                    savePath = Server.MapPath("/ExportFile");
                    break;
                default:
                    return ToJson(false, "不支持的验证有效类型:" + exportType, "获取信息成功");
            }
            #endregion
            // The archive path is the configured prefix, a hyphen, then the current user's id
            // followed directly by the day as yyyyMMdd. Repeated calls by the same user on the
            // same day therefore target the same path.
            string zip_path = Path.Combine(savePath, zipFileName + "-" + memberShip.Current.Id + DateTime.Now.ToString("yyyyMMdd") + ".zip");
            #region 创建压缩对象
            using (var zip = new Ionic.Zip.ZipFile(zip_path, Encoding.Default))
            {
                foreach (var item in fileList)
                {
                    // GetFullPath collapses ".." segments, so the containment check sees the real
                    // target.
                    string file_path = Path.GetFullPath(Path.Combine(savePath, item));
                    // Names outside the folder or not on disk are skipped without error, so the
                    // saved archive can hold fewer files than requested, even none.
                    if (IsInsideFolder(savePath, file_path) && System.IO.File.Exists(file_path))
                    {
                        // An empty directory argument places each entry at the root of the
                        // archive.
                        zip.AddFile(file_path, "");
                    }
                }
                zip.Save();
            }
            #endregion
            // FileName is only prefix + ".zip" for display; FilePath is the full server path of
            // the saved archive.
            return ToJson(true, "压缩文件成功", "获取信息成功", new { ZipFile = new { KeyType = exportType, FileName = zipFileName + ".zip", FilePath = zip_path } });
        }

        /// <summary>
        /// 下载导出文件
        /// </summary>
        /// <param name="fileName">文件名称</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SysLogFilter("下载导出文件")]
        public ActionResult DownloadExportFile(string rFileName, string fileName, string exportType, bool? exportExcel)
        {
            #region 验证参数合法性
            // rFileName is the stored name on disk; fileName is an optional name for the download.
            if (string.IsNullOrEmpty(rFileName))
            {
                return ToJson(false, "下载文件名不能为空", "获取信息成功");
            }
            // A null type becomes empty, which falls to the default branch and returns the
            // unsupported-type error.
            if (exportType == null) exportType = "";
            #endregion
            #region 确定文件所在地址
            string savePath = "";
            switch (exportType)
            {
                case StringDefine.EXPORT_FILE_TYPE_FILE:
                    savePath = Server.MapPath("/ExportFile");
                    break;
                default:
                    return ToJson(false, "不支持的验证有效类型:" + exportType, "获取信息成功");
            }
            #endregion

            // Resolution and containment work as in ZipExportFile; a name that escapes the folder
            // is answered as a missing file.
            string file_path = Path.GetFullPath(Path.Combine(savePath, rFileName));
            if (!IsInsideFolder(savePath, file_path) || !System.IO.File.Exists(file_path))
            {
                return ToJson(false, "待下载文件不存在", "获取信息成功");
            }

            string file_type = Path.GetExtension(file_path);
            // Without fileName, the part before the first hyphen plus the extension is used, so
            // "Export-...zip" is offered as "Export.zip", which matches the naming in
            // ZipExportFile.
            string file_name = string.IsNullOrEmpty(fileName) ? rFileName.Split('-')[0] + file_type : fileName;
            // The whole file is read into memory first so it can be deleted before the response is
            // sent.
            var file_byte = System.IO.File.ReadAllBytes(file_path);

            // Each download is one-shot: a second request for the same name gets the missing-file
            // error.
            System.IO.File.Delete(file_path);
            return File(file_byte, MIMEAssistant.GetMIMEType(file_type), file_name);


        }

        private static bool IsInsideFolder(string basePath, string fullPath)
        {
            // The base is normalised, trailing separators are stripped, and exactly one separator
            // is appended. Without that separator, "C:\x\ExportFileOld\a" would pass for base
            // "C:\x\ExportFile". The folder path itself does not count as inside.
            string root = Path.GetFullPath(basePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 系统消息通知管理
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult Message(MemberShip memberShip, ICBCRMQueryFactory factory)
        {
            // Takes the first company row, or null when the table is empty.
            var company = factory.Create<CompanyInfo>(false).FirstOrDefault();
            return ToJson(true, "", "获取信息成功", new { Company = company });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult Email(MemberShip memberShip)
        {

            return Json(new { Status = false, Message = "功能待开发" });
        }

        /// <summary>
        /// 导出会员的大数据方法
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [ValidateInput(false)]
        [SysLogFilter("导出数据")]
        public FileResult ExportExcel(string html, string fileName, string contentType, string ext)
        {
            #region 添加层级表头
            // The serial-number cell spans this header row and the next, so the posted html is
            // expected to begin with the matching column-heading row.
            string c_style = " rowspan=\"2\" ";
            StringBuilder buffer = new StringBuilder();
            // The wrapper width depends only on whether the user agent contains "MSIE".
            if (this.Request.UserAgent.IndexOf("MSIE") == -1)
            {
                buffer.Append("<div style=\"width:580px\"><table border=\"1\">");
            }
            else
            {
                buffer.Append("<div style=\"width:600px\"><table border=\"1\">");
            }

            // A leading row of empty cells sits above the grouped header.
            buffer.Append("<tr><td></td><td></td><td></td><td></td><td></td><td></td><td></td><td></td><td></td><td></td><td></td><td></td><td></td><td></td><td></td><td></td><td></td><td></td><td></td><td></td><td></td>");
            buffer.Append("<td></td><td></td><td></td><td></td><td></td><td></td><td></td><td></td><td></td><td></td><td></td><td></td><td></td><td></td><td></td><td></td><td></td><td></td><td></td><td></td>");
            buffer.Append("<td></td><td></td><td></td><td></td></tr>");

            buffer.Append("<tr><td " + c_style + ">序号<h1></h1></td>");
            // The group headings, with their column spans, describe the layout of the posted
            // columns that follow.
            buffer.Append("<td colspan=\"12\">原党员基本信息</td>");
            buffer.Append("<td colspan=\"4\">民族、宗教信仰</td>");
            buffer.Append("<td colspan=\"8\">参加工会组织的情况</td>");
            buffer.Append("<td colspan=\"9\">党员关系（原积分制管理表）</td>");
            buffer.Append("<td colspan=\"13\">奖惩情况</td></tr>");
            // The built header goes before the posted html, so the posted rows must continue the
            // same table.
            html = buffer.ToString() + html;
            #endregion
            #region 构造Excel
            var bc = new StringBuilder();
            // For IE, an Excel XML block inside an HTML comment names the sheet Sheet1 and sets a
            // default column width of 80.
            if (Request.Browser.Browser == StringDefine.BROWSER_IE)
            {
                bc.Append("<!--");
                bc.Append("<xml>");
                bc.Append("<x:ExcelWorkbook>");
                bc.Append("<x:ExcelWorksheets>");
                bc.Append("<x:ExcelWorksheet>");
                bc.Append("<x:Name>Sheet1</x:Name>");
                bc.Append("<x:WorksheetOptions><x:DefaultColumnWidth>80</x:DefaultColumnWidth>");
                bc.Append("</x:WorksheetOptions>");
                bc.Append("</x:ExcelWorksheet>");
                bc.Append("</x:ExcelWorksheets>");
                bc.Append("</x:ExcelWorkbook>");
                bc.Append("</xml>");
                bc.Append("-->");
            }
            bc.Append(html.Replace(StringDefine.STRING_S, StringDefine.STRING_SPACE));
            #endregion
            #region 判断是IE或是非IE浏览器区分打印
            byte[] data;
            // IE receives the raw HTML as UTF-8 bytes, with the extension defaulting to .xls and
            // the MIME type taken from it. Other browsers get a workbook converted by NPOIExcel
            // with an xlsx content type default, but no default extension.
            if (this.Request.Browser.Browser == StringDefine.BROWSER_IE)
            {
                if (ext == null || ext == "")
                    ext = ExcelDefine.EXCEL_EXT_XLS;//设置导出扩展名为.xls
                if (contentType == null || contentType == "")
                    contentType = MIMEAssistant.GetMIMEType(ext);

                data = Encoding.UTF8.GetBytes(bc.ToString());
            }
            else
            {
                if (contentType == null || contentType == "")
                    contentType = ExcelDefine.EXCEL_CONTENT_TYPE_APPLICATION_XLSX;

                data = NPOIExcel.HtmlToExcel(bc.ToString());
            }
            #endregion
            // The download name is fileName + ext; a null ext adds nothing in C# string
            // concatenation.
            return File(data, contentType, (fileName) + ext); // 输出文件到客户端下载
        }

        /// <summary>
        /// 短信发送历史记录查看
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SysLogFilter("查看短信发送记录")]
        [HttpGet]
        public ActionResult SmsHistory(ICBCRMQueryFactory factory, MemberShip memberShip, int pageIndex, int pageSize)
        {
            // When memberShip is null, the response carries null in place of a pager.
            IPagers<SMShistory> pagers = null;
            if (memberShip != null)
            {
                long memberID = memberShip.Current.Id;
                // The query is built with a data-auth adapter for SMS send history under the
                // member role, which applies the member-role data filter before any other
                // condition.
                IQueryable<SMShistory> querys = factory.Create<SMShistory>(true, new DataAuthAdapterMetaData(DataAuthAdapterMetaData.SmsSendHistory, MELVABEX.Models.Entity.Partial.QueryModel.ROLE_MEMBER, ""));

                // Only records whose Status is the literal success text are listed.
                querys = querys.Where(p => p.Status == "发送成功");

                // Records are sorted newest first by SMTime before paging, so page boundaries stay
                // consistent between requests.
                pagers = querys.OrderByDescending(p => p.SMTime).ToPagers(pageIndex, pageSize);
            }
            return ToJson(true, "", StringDefine.VIEW_ENTITY, pagers);
        }

    }
}
