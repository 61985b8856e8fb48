// What CustomerController.CreateAssignImport hands on to (the session's member, its data filter, the customer, user and import services), written from its calls.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Web.Hosting;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using MELVABEX.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;

namespace MELVABEX.Controllers
{
    public partial class CustomerController
    {
        private LoginInfo LoginInfo
        {
            get { return new LoginInfo(MELVABEXSessionManager.Identity()); }
        }

        private bool onlyCurrentUser
        {
            get { return !LoginInfo.IsSuperRole.GetValueOrDefault(); }
        }

        /// <summary>The owners whose customers the member may see (null: all), for a member limited to his own.</summary>
        private List<long> GetDISSQLFilter(bool onlyCurrent)
        {
            return onlyCurrent ? MELVABEXSessionManager.Identity().GetAuthUsers(CustomerService.CustomerModule) : null;
        }

        /// <summary>The site's result writes itself (a GET stays refused by MVC's JSON answer).</summary>
        protected ActionResult Json(SysActionResult result)
        {
            return Request.HttpMethod == "GET" ? (ActionResult)base.Json(result) : result;
        }

        protected ActionResult Json(SysActionResult result, JsonRequestBehavior behavior)
        {
            return result;
        }

        /// <summary>Fills the entity from the JSON text and saves it.</summary>
        private string ParseEntity(string json, Basic<long> entity)
        {
            JsonConvert.PopulateObject(json, entity);
            var factory = MELVABEXAppContext.GetQueryFactory();
            factory.Repository.Save(entity);
            factory.Repository.SubmitChange();
            return new JObject(new JProperty("Success", true), new JProperty("Data", entity.Id)).ToString(Formatting.None);
        }

        /// <summary>Saves each contact of the JSON text's list under that key, set by the action.</summary>
        private string ParseEntities(string json, string key, Action<Contacts> set)
        {
            var factory = MELVABEXAppContext.GetQueryFactory();
            var ids = new JArray();
            foreach (var item in (JArray)JObject.Parse(json)[key] ?? new JArray())
            {
                var contact = item.ToObject<Contacts>();
                set(contact);
                factory.Repository.Save(contact);
                ids.Add(contact.Id);
            }
            factory.Repository.SubmitChange();
            return new JObject(new JProperty("Success", true), new JProperty("Data", ids)).ToString(Formatting.None);
        }
    }

    /// <summary>The signed-in member as the customer services see him.</summary>
    public class LoginInfo
    {
        private readonly MemberShip member;

        public LoginInfo(MemberShip member)
        {
            this.member = member;
        }

        public string Name { get { return member.Current.FullName; } }

        public long UserId { get { return member.Current.Id; } }

        public bool? IsSuperRole { get { return member.IsSuperAdmin; } }

        /// <summary>The member's customer data authority is unlimited.</summary>
        public bool IsAllMember { get { return member.GetAuthUsers(CustomerService.CustomerModule) == null; } }

        /// <summary>The member's customer data authority reaches other members' customers.</summary>
        public bool IsManager { get { return IsAllMember || member.GetAuthUsers(CustomerService.CustomerModule).Any(u => u != UserId); } }
    }

    public class PublicQueryOption
    {
        public string keyword { get; set; }
        public int limit { get; set; }
        public int start { get; set; }
        public string sort { get; set; }
        public string dir { get; set; }
        public long currentUserId { get; set; }
        public bool recycle { get; set; }
        public bool onlyCurrentUser { get; set; }
    }

    public class ExportHeaderColumn
    {
        public string Name { get; set; }
        public string Renderer { get; set; }
    }

    /// <summary>Codes of the customer actions' failures (numbers chosen here).</summary>
    public enum RequestCustomerActionResultCode
    {
        FormatError = 1,
        QueryParamError = 2
    }

    public class CusAppException : Exception
    {
        public CusAppException(string message) : base(message) { }
    }

    public static class CusConfig
    {
        /// <summary>The appSettings value; one beginning with "~/" is that path of the site.</summary>
        public static string AppSetting(string key)
        {
            var value = ConfigurationManager.AppSettings[key];
            return value != null && value.StartsWith("~/") ? HostingEnvironment.MapPath(value) : value;
        }
    }

    public static class CusExcelHelper
    {
        /// <summary>Writes the sheet of the columns' headings as name.xls in the folder of "fileSaveRelativePath".</summary>
        public static SysActionResult CreateTemplateXls2(string name, ExportHeaderColumn[] columns)
        {
            var book = new HSSFWorkbook();
            var row = book.CreateSheet(name).CreateRow(0);
            for (var i = 0; i < columns.Length; i++)
                row.CreateCell(i).SetCellValue(columns[i].Name);
            var folder = CusConfig.AppSetting("fileSaveRelativePath");
            Directory.CreateDirectory(folder);
            using (var file = File.Create(Path.Combine(folder, name + ".xls")))
                book.Write(file);
            return new SysActionResult { Success = true, Data = name + ".xls" };
        }
    }

    public partial class CustomerService
    {
        /// <summary>The customer module, whose data authority is the customers'.</summary>
        public const long CustomerModule = 1020000L;

        /// <summary>The heading of the import template's name column (CreateCustomerImportTemplate's first).</summary>
        private const string NameHeading = "客户名称";

        private static List<Customer> Live(List<long> owners)
        {
            return new EntityBiz<Customer>().FindAll().Where(c => owners == null || (c.Owner.HasValue && owners.Contains(c.Owner.Value))).ToList();
        }

        private static string NameList(IEnumerable<Customer> customers, string name, int max)
        {
            return JsonConvert.SerializeObject(customers.Where(c => c.Name != null && c.Name.Contains(name ?? "")).Take(max).Select(c => new { id = c.Id, name = c.Name }));
        }

        public static string PublicLikeNames(string name, List<long> owners, int max)
        {
            return NameList(Live(owners), name, max);
        }

        /// <summary>The names of the public pool's customers (no owner) like the name.</summary>
        public static string PubicCusLikeName(string name, List<long> owners, bool foundation = false)
        {
            if (foundation)
                throw new NotSupportedException();
            return NameList(Live(null).Where(c => c.Owner == null), name, int.MaxValue);
        }

        /// <summary>A page of the public pool's customers (no owner) whose name holds the keyword.</summary>
        public static object GetPublicCustomers(PublicQueryOption option, ref int total)
        {
            var pool = new EntityBiz<Customer>().FindAll().Where(c => c.Owner == null && (string.IsNullOrEmpty(option.keyword) || (c.Name ?? "").Contains(option.keyword))).OrderBy(c => c.Id).ToList();
            total = pool.Count;
            return pool.Skip(Math.Max(option.start, 0)).Take(option.limit).Select(c => new { id = c.Id, name = c.Name }).ToList();
        }

        public static object GetFoundationCustomers(PublicQueryOption option, ref int total)
        {
            throw new NotSupportedException();
        }

        /// <summary>Gives the customers of the ids (for a member limited to his own, only his) to the member userId.</summary>
        public static SysActionResult AssignCustomers(string idStr, long userId, string operatorName, bool isManager, bool onlyCurrent, long operatorId)
        {
            var ids = CommonMethod.GetLongs(idStr ?? "", ",");
            if (onlyCurrent)
                ids = Live(new List<long> { operatorId }).Where(c => ids.Contains(c.Id)).Select(c => c.Id).ToList();
            new Customer().ChangeBelongTo(ids, userId, operatorName, operatorId);
            return new SysActionResult { Success = ids.Count > 0, Data = ids };
        }

        public static SysActionResult AssignFoundationCustomers(string idStr, long userId, string operatorName, bool isManager, bool onlyCurrent, long operatorId)
        {
            throw new NotSupportedException();
        }

        /// <summary>The member's own customers of the ids (a manager: any) go to the member userId.</summary>
        public static SysActionResult ChangeCustomerUsers(string idStr, long userId, string operatorName, bool isManager)
        {
            return AssignCustomers(idStr, userId, operatorName, isManager, !isManager, MELVABEXSessionManager.Identity().Current.Id);
        }

        public static void MoveGroup(string id, long groupId, string cstate, int level)
        {
            throw new NotSupportedException();
        }

        public static void MoveOutGroup(string id, long groupId)
        {
            throw new NotSupportedException();
        }

        /// <summary>The number of live customers of each state.</summary>
        public static object CustomerStateCount()
        {
            return Live(null).GroupBy(c => c.State).Select(g => new { state = g.Key, count = g.Count() }).ToList();
        }

        /// <summary>Puts the customers of the ids in the state csId.</summary>
        public static SysActionResult CustomerStateChange(string idStr, long csId)
        {
            var factory = MELVABEXAppContext.GetQueryFactory();
            var ids = CommonMethod.GetLongs(idStr ?? "", ",");
            var customers = Live(null).Where(c => ids.Contains(c.Id)).ToList();
            foreach (var customer in customers)
            {
                customer.State = (int)csId;
                factory.Repository.Update(customer);
            }
            factory.Repository.SubmitChange();
            return new SysActionResult { Success = customers.Count > 0, Data = customers.Select(c => c.Id).ToList() };
        }

        public static object GetCustomerSysNames(string cname, string ctname)
        {
            throw new NotSupportedException();
        }

        public static object CustomerExport(string idStr, long moduleId, int setId, long userId)
        {
            throw new NotSupportedException();
        }

        public static object CustomerExportToProject(List<long> ids, long moduleId, int setId, long userId)
        {
            throw new NotSupportedException();
        }

        public static object GetCustomerCSAndReportNo(long customerId)
        {
            throw new NotSupportedException();
        }

        public static object CustomerShowColumns()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The customers of the uploaded file (the attachment fileId, an .xls under /Uploads/): its first sheet's first
        /// non-blank row is the heading, the template's name column or a customer property's name.
        /// </summary>
        private static List<Customer> ReadImport(long fileId)
        {
            var file = new EntityBiz<Attachmet>().FindById(fileId);
            if (file == null)
                return new List<Customer>();
            var names = typeof(Customer).GetProperties().Select(p => p.Name).ToDictionary(n => n, n => n);
            names[NameHeading] = "Name";
            var excel = new Excel();
            excel.OnSetMember += (sender, args) => args.UseDefault = true;
            return excel.Read<Customer>(HostingEnvironment.MapPath("/Uploads/" + file.Path), names)
                .Where(c => !string.IsNullOrWhiteSpace(c.Name)).ToList();
        }

        /// <summary>The file's customers, not saved.</summary>
        public static SysActionResult GetCustomerImportInfo(long fileId, string operatorName, bool isSuper, bool isAllMember)
        {
            var customers = ReadImport(fileId);
            return new SysActionResult { Success = customers.Count > 0, Data = customers.Select(c => new { name = c.Name }).ToList() };
        }

        /// <summary>Saves the file's customers, owned and added by the member; gives their ids.</summary>
        public static SysActionResult ImportCustomer2(long fileId, string operatorName, bool isSuper, bool isAllMember)
        {
            var customers = ReadImport(fileId);
            var member = MELVABEXSessionManager.Identity().Current;
            var factory = MELVABEXAppContext.GetQueryFactory();
            foreach (var customer in customers)
            {
                customer.Owner = member.Id;
                customer.OwnerTime = customer.AddTime = DateTime.Now;
                customer.AddBy = member;
                factory.Repository.Save(customer);
            }
            factory.Repository.SubmitChange();
            return new SysActionResult { Success = customers.Count > 0, Data = customers.Select(c => c.Id).ToList() };
        }
    }

    public static class PublicService
    {
        public static object GetCustomerNewPartData()
        {
            throw new NotSupportedException();
        }

        public static object PhoneCustomerState()
        {
            throw new NotSupportedException();
        }

        /// <summary>The customer's id, its owner's id and its owner.</summary>
        public static Tuple<long, long?, User> GetChangeCustomerChangeInfo(long customerId)
        {
            var customer = new EntityBiz<Customer>().FindById(customerId);
            return Tuple.Create(customerId, customer.Owner, new EntityBiz<User>().FindById(customer.Owner));
        }
    }

    public partial class UserService
    {
        /// <summary>The live members.</summary>
        public static List<User> GetUsers()
        {
            return new EntityBiz<User>().FindAll();
        }

        /// <summary>The live members whose name or login holds the keyword (id, name, login).</summary>
        public static object GetDataGridUserList(MELVABEX.Service.User.UserQueryOption option)
        {
            return GetDirectorByNameOrUserName(option.keyword, option.cuid);
        }

        public static object GetDirectorByNameOrUserName(string name, long userId)
        {
            return GetUsers().Where(u => string.IsNullOrEmpty(name) || (u.FullName ?? "").Contains(name) || (u.UserName ?? "").Contains(name))
                .Select(u => new { id = u.Id, name = u.FullName, userName = u.UserName }).ToList();
        }
    }

    public static class ProjectCustomerRclService
    {
        public static List<long> ExportProject2Customer(long projectId)
        {
            throw new NotSupportedException();
        }
    }
}

namespace MELVABEX.Service.User
{
    public class UserQueryOption
    {
        public string keyword { get; set; }
        public long cuid { get; set; }
        public bool isManager { get; set; }
        public bool isAdmin { get; set; }
        public bool recycle { get; set; }
        public bool onlyCurrentUser { get; set; }
    }
}

namespace MELVABEX.Utils.ExceptionHandle
{
    public static class QueryExceptionHandle
    {
        public static string Handle(NHibernate.QueryException e)
        {
            return e.Message;
        }
    }
}
