using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Mvc;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using NHibernate.Criterion;
using Newtonsoft.Json.Linq;
using NPOI.SS.UserModel;

namespace MELVABEX.Controllers
{
    /// <summary>The names MarketController.GiftQueryForms (query forms, gifts, the activity schedule) reads that no piece held: its services, form ids, saved form defaults, export lists and gift query.</summary>
    public partial class MarketController
    {
        internal interface IContactsService
        {
            List<Contacts> GetAll();
            IEnumerable<Contacts> GetByCustomerRecursive(long[] customerIds);
        }

        internal interface IDicDataService { List<DictionaryData> GetAll(); }

        internal interface IDictionaryService { List<DictionaryData> GetAll(); }

        internal interface ICommonService
        {
            T GetModelById<T>(int id);
            object[] GetAllById(string entityName, IEnumerable<long> ids);
        }

        internal interface IUserService { string LogNameQueryForm { get; set; } }

        internal class MarketServices : IContactsService, IDicDataService, IDictionaryService, ICommonService, IUserService
        {
            public List<Contacts> GetAll() { return new EntityBiz<Contacts>().FindAll(); }

            public IEnumerable<Contacts> GetByCustomerRecursive(long[] customerIds)
            {
                Func<Customer, bool> under = null;
                under = c => c != null && (customerIds.Contains(c.Id) || under(c.Parent));
                return GetAll().Where(c => under(c.Customer));
            }

            List<DictionaryData> IDicDataService.GetAll() { return new EntityBiz<DictionaryData>().FindAll(); }
            List<DictionaryData> IDictionaryService.GetAll() { return new EntityBiz<DictionaryData>().FindAll(); }

            public T GetModelById<T>(int id) { return DataFacade.GetById<T>(id); }

            public object[] GetAllById(string entityName, IEnumerable<long> ids)
            {
                return ids.Select(id => DataFacade.CurrentSession.Get(entityName, id)).Where(r => r != null).ToArray();
            }

            public string LogNameQueryForm { get; set; }
        }

        private static class ServiceContainer
        {
            public static T Resolve<T>() { return (T)(object)new MarketServices(); }
        }

        private static class ServiceFactory
        {
            public static ICommonService CreateCommonService() { return new MarketServices(); }
        }

        private static class OfType
        {
            public const string TransacEnty = "TransacEnty";
            public const string MarketExploreEntryDetailDialog = "MarketExploreEntryDetailDialog";
            public const string MarketPriceInquiry = "MarketPriceInquiry";
            public const string MarketPriceEnquiryEntry = "MarketPriceEnquiryEntry";
        }

        private enum ExportType { TransecEnty = 1 }

        private static class ExportHelper
        {
            public static List<OutExportInfo> GetOutExportInfoList(ExportType type)
            {
                return new EntityBiz<OutExportInfo>().FastFindWhere("ExportType", (int)type);
            }

            public static int GetOutExportInfoTotal(ExportType type) { return GetOutExportInfoList(type).Count; }
        }

        private class QueryHelper
        {
            public QueryFormSubmitDefault CreateQueryFormSubmitDefaultVm(string formId)
            {
                return new EntityBiz<QueryFormSubmitDefault>().FastFindWhere("FormId", formId).OrderByDescending(d => d.Id).FirstOrDefault();
            }
        }

        private static class ExecutesService
        {
            public static List<QueryFormExecute> GetByFormId(string formId) { return new EntityBiz<QueryFormExecute>().FastFindWhere("FormId", formId); }
        }

        public class QueryFormViewModel
        {
            public List<QueryFormExecute> Executes { get; set; }
            public List<OutExportInfo> OutExportInfos { get; set; }
            public int OutExportInfoTotal { get; set; }
            public SelectList Projects { get; set; }
        }

        private SelectList Ssl() { return new SelectList(new EntityBiz<Project>().FindAll(), "Id", "Name"); }

        private static string RetriveFidName(string name, string kind) { return kind + "：" + name; }

        private class MarketDataService
        {
            public string GetMarketEntryName(int id) { throw new NotSupportedException(); }
        }

        private class MarketGiftCreateHelper
        {
            public IWorkbook solveExcel(DateTime date) { throw new NotSupportedException(); }
        }

        private static class ApplicationDirectoryManager
        {
            public static void CreateDirectory(string path) { Directory.CreateDirectory(path); }
        }

        private static class UserLevel
        {
            public static readonly MemberGrade Employee = null;
        }

        private bool Actived { get { return Request["Actived"] == "true"; } }
        private bool Deleted { get { return Request["Deleted"] == "true"; } }

        private readonly GiftQuery rs = new GiftQuery();

        private static void ProcessParams(MarketController controller, bool isDetailQuery, int sEcho, int iDisplayLength, int iDisplayStart, string sSearch)
        {
            controller.rs.Echo = sEcho;
            controller.rs.Start = iDisplayStart;
            controller.rs.Length = iDisplayLength;
        }

        private ActionResult ProcessResult(QueryResult<Basic<long>> result) { throw new NotSupportedException(); }

        private class GiftQuery
        {
            public int Echo, Start, Length;
            public event Action<SysActionResult> OnResult;
            public event EventHandler<FilterPropsArgs> OnFilterProps;
            public event EventHandler<FilterEntityPropsArgs> OnFilterEntityProps;

            public T Query<T>(string entityName, Action<GiftCriteria> criteria) { throw new NotSupportedException(); }
        }

        private class GiftCriteria
        {
            public NHibernate.ICriteria Criteria;
            public void AddSortOrder(Order order) { Criteria.AddOrder(order); }
            public void AddCriterion(ICriterion criterion) { Criteria.Add(criterion); }
        }

        private class FilterPropsArgs : EventArgs { public List<string> Props = new List<string>(); }

        private class FilterEntityPropsArgs : EventArgs
        {
            public string ParentPropName;
            public object Val;
            public JToken JToken;
            public bool Handled;
        }
    }

    internal static class MarketMemberExtensions
    {
        public static VisibleCustomers Customers(this MemberShip member)
        {
            var owners = new EntityBiz<Customer>().FindAll().Where(c => c.Owner != null).Select(c => c.Owner.Value).Distinct();
            var auth = member.GetAuthUsers(2050103L);
            return new VisibleCustomers { Models = owners.Where(o => auth == null || auth.Contains(o)).Select(o => new VisibleCustomer { UserId = o }).ToArray(), Datas = new string[0] };
        }
    }

    internal class VisibleCustomers
    {
        public VisibleCustomer[] Models;
        public string[] Datas;
    }

    internal class VisibleCustomer { public long UserId; }
}

namespace MELVABEX.Models
{
    public class QueryResult<T>
    {
    }
}

namespace MELVABEX.Data
{
    public static class ServiceFactory
    {
        public static object CreateDicDataService() { return new MELVABEX.Controllers.MarketController.MarketServices(); }
    }
}
