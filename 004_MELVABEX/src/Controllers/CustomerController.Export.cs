using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using MELVABEX.Utils;

// What .TemplateExport's member export reads: the records outside the recycle bin, the template's names and the exporter.
namespace MELVABEX.Controllers
{
    public partial class CustomerController
    {
        private readonly RecordList<User> userService = new RecordList<User>();
        private readonly RecordList<DictionaryData> dictService = new RecordList<DictionaryData>();
        private readonly RecordList<MemberGrade> memberGradeService = new RecordList<MemberGrade>();
        private readonly RecordList<Area> areaService = new RecordList<Area>();
        private const string ftpServer = "~";
        private Dictionary<string, int> templateColumnCases;
        private HttpApplicationStateBase Application { get { return HttpContext.Application; } }
    }

    public class RecordList<T> where T : Basic<long>
    {
        public List<T> GetByIsNotDelete() { return new EntityBiz<T>().FindAll().ToList(); }
        public List<T> GetList() { return GetByIsNotDelete(); }
        public List<T> GetAreaList(long? parentId, int? rank) { return GetByIsNotDelete(); }
    }

    public static class ExcelHelper
    {
        /// <summary>The template's form (its rows 0–1 name the columns in text) is given by no file.</summary>
        public static void ExportData<T>(List<T> list, CreateSheetArgs args, bool exists, string saved, string template)
        {
            throw new NotSupportedException();
        }
    }
}

namespace MELVABEX.Models.ViewEntity
{
    public static class ApplicationNames
    {
        public const string ExportTempFile = "ExportTempFile";
        public const string CustomerTemplate = "CustomerTemplate";
    }
}
