using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using MELVABEX.Models.Entity;
using NPOI.XSSF.UserModel;

namespace MELVABEX.Utils
{
    /// <summary>Fixed strings of the tools' exports (values chosen here: no file gives them).</summary>
    public static class StringDefine
    {
        /// <summary>Export type of the files under /ExportFile.</summary>
        public const string EXPORT_FILE_TYPE_FILE = "file";
        /// <summary>HttpBrowserCapabilities.Browser of Internet Explorer.</summary>
        public const string BROWSER_IE = "IE";
        /// <summary>The HTML space replaced by a plain space in an exported sheet.</summary>
        public const string STRING_S = "&nbsp;";
        public const string STRING_SPACE = " ";
        /// <summary>Code of a reply that shows records.</summary>
        public const string VIEW_ENTITY = "200";
    }

    public static class ExcelDefine
    {
        public const string EXCEL_EXT_XLS = ".xls";
        public const string EXCEL_CONTENT_TYPE_APPLICATION_XLSX = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
    }

    public static class AppConfigHelper
    {
        /// <summary>Name the zipped exports start with: appSetting ZipFileBeforeName, else "export".</summary>
        public static string ZipFileBeforeName
        {
            get { return ConfigurationManager.AppSettings["ZipFileBeforeName"] ?? "export"; }
        }
    }

    public static class MIMEAssistant
    {
        /// <summary>The MIME type of a file extension (".zip", ".xls", …).</summary>
        public static string GetMIMEType(string ext)
        {
            return MimeMapping.GetMimeMapping("file" + ext);
        }
    }

    public static class NPOIExcel
    {
        /// <summary>An HTML table as an .xlsx sheet: one row per tr, one cell per td/th (their text), colspan kept as empty cells.</summary>
        public static byte[] HtmlToExcel(string html)
        {
            var book = new XSSFWorkbook();
            var sheet = book.CreateSheet("Sheet1");
            var r = 0;
            foreach (Match tr in Regex.Matches(html, "<tr[^>]*>(.*?)</tr>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
            {
                var row = sheet.CreateRow(r++);
                var c = 0;
                foreach (Match td in Regex.Matches(tr.Groups[1].Value, "<t[dh]([^>]*)>(.*?)</t[dh]>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
                {
                    row.CreateCell(c).SetCellValue(HttpUtility.HtmlDecode(Regex.Replace(td.Groups[2].Value, "<[^>]*>", "")).Trim());
                    var span = Regex.Match(td.Groups[1].Value, "colspan=\"?(\\d+)");
                    c += span.Success ? int.Parse(span.Groups[1].Value) : 1;
                }
            }
            using (var stream = new MemoryStream())
            {
                book.Write(stream);
                return stream.ToArray();
            }
        }
    }

    /// <summary>Dictionary codes of the tools desk's posts (the comments give 16 and 17).</summary>
    public static class BusinessPost
    {
        /// <summary>业务负责人, post 16.</summary>
        public const string OnBPPost_YEWUFUZEREN = "16";
    }

    public static class GonghuiOnJob
    {
        /// <summary>基层主席, post 17.</summary>
        public const string GonghuiOnJob_KOUNEI_FUZE = "17";
    }

    public static partial class DictionaryClass
    {
        /// <summary>The posts dictionary (id chosen here).</summary>
        public const long GANGWEI = 100133;
        /// <summary>Code of the member status "正式".</summary>
        public const string RENYUANZHUANGTAI_ZHENGSHI = "ZHENGSHI";
    }

    /// <summary>Dictionary entries by id, through the application's repository.</summary>
    public static class Dictionary
    {
        public static DictionaryData GetDictionaryByID(long id)
        {
            return MELVABEXAppContext.GetQueryFactory().NRepository.FindById(typeof(DictionaryData), id) as DictionaryData;
        }
    }

    public static class MemberServiceClassHelper
    {
        /// <summary>One counted member on one post.</summary>
        public class JieGuo
        {
            public long Id { get; set; }
            public string Name { get; set; }
            public string BusinessOnJob { get; set; }
            public string GonghuiOnJob { get; set; }
            public long? JobId { get; set; }
        }

        public static JieGuo jieGuo(long id, string name, string businessOnJob, string gonghuiOnJob, long? jobId)
        {
            return new JieGuo { Id = id, Name = name, BusinessOnJob = businessOnJob, GonghuiOnJob = gonghuiOnJob, JobId = jobId };
        }
    }
}
