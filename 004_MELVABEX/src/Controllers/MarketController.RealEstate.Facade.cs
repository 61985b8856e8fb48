using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.IO;
using System.Net;
using System.Reflection;
using System.Web.Mvc;
using System.Web.Security;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
    /// <summary>The names MarketController.RealEstate reads that no piece held: its facade, the readers of the posted JSON, its search fields and its change log.</summary>
    public partial class MarketController
    {
        private readonly MarketFacade marketFacade = new MarketFacade();

        private class DictionaryDataEntityArgs
        {
            public string Search { get; set; }
            public string FilterType { get; set; }
        }

        /// <summary>The posted body's text, read from its start.</summary>
        private string PostedText()
        {
            Request.InputStream.Position = 0;
            return new StreamReader(Request.InputStream).ReadToEnd();
        }

        private JObject GetJson()
        {
            var text = PostedText();
            return string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
        }

        private static bool IsBlank(JToken token)
        {
            return token == null || token.Type == JTokenType.Null || (token.Type == JTokenType.String && (string)token == "");
        }

        private static string GetString(JObject data, string key)
        {
            return IsBlank(data[key]) ? null : (string)data[key];
        }

        private static decimal GetDecimal(JObject data, string key)
        {
            return IsBlank(data[key]) ? 0m : (decimal)data[key];
        }

        private static long GetLong(JObject data, string key)
        {
            return IsBlank(data[key]) ? 0L : (long)data[key];
        }

        private static int GetInt(JObject data, string key)
        {
            return IsBlank(data[key]) ? 0 : (int)data[key];
        }

        private static long GetIntMust(JObject data, string key)
        {
            return (long)data[key];
        }

        private static DateTime? GetDate(JObject data, string key)
        {
            return IsBlank(data[key]) ? (DateTime?)null : (DateTime)data[key];
        }

        private static ActionResult BadRequest(string message)
        {
            return new HttpStatusCodeResult(HttpStatusCode.BadRequest, message);
        }

        private static class Util
        {
            public static bool PhaseProblemRecordsLogFields(PhaseProblemRecords stored, PhaseProblemRecords posted, RolePrincipal principal)
            {
                if (stored == null) return false;
                var changes = new JObject();
                foreach (var property in typeof(PhaseProblemRecords).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    object before = property.GetValue(stored), after = property.GetValue(posted);
                    if (!Equals(before, after)) changes.Add(property.Name, new JArray(before, after));
                }
                if (changes.Count == 0) return false;
                LogHelper.ActionInfo(typeof(PhaseProblemRecords).Name, changes.ToString(Formatting.None));
                return true;
            }
        }
    }

    public class MarketFacade
    {
        private static SysActionResult List<T>() where T : Basic<long>
        {
            return new SysActionResult { Result = true, Data = new EntityBiz<T>().FindAll() };
        }

        private static SysActionResult Save<T>(T record) where T : Basic<long>
        {
            // A stored record keeps its adder and add time, which no form posts.
            var stored = record.Id > 0 ? DataFacade.CurrentSession.Get<T>(record.Id) : null;
            if (stored != null) { record.AddBy = stored.AddBy; record.AddTime = stored.AddTime; }
            var saved = record.Id > 0 ? DataFacade.CurrentSession.Merge(record) : record;
            new EntityBiz<T>().SaveOrUpdate(saved);
            return new SysActionResult { Result = true, Data = new Dictionary<string, object> { { "Id", saved.Id } } };
        }

        private static SysActionResult Delete<T>(decimal id) where T : Basic<long>
        {
            var biz = new EntityBiz<T>();
            var record = biz.FindById((long)id);
            if (record == null) return new SysActionResult { Result = false };
            biz.Deletes(new[] { record });
            return new SysActionResult { Result = true };
        }

        public SysActionResult GetBuildings() { return List<Building>(); }
        public SysActionResult GetBuildingItems() { return List<NewProd>(); }
        public SysActionResult GetProjects() { return List<Project>(); }
        public SysActionResult GetStbs() { return List<Stb>(); }
        public SysActionResult GetOwners() { return List<Owner>(); }
        public SysActionResult GetCustomers() { return List<Customer>(); }
        public SysActionResult GetCertificates() { return List<Certificate>(); }
        public SysActionResult GetHouseHolds() { return List<HouseHold>(); }
        public SysActionResult GetCertOwners() { return List<CertOwner>(); }
        public SysActionResult GetPhaseProblemRecords() { return List<PhaseProblemRecords>(); }

        public SysActionResult GetCertOwnerbyCertId(long certId)
        {
            return new SysActionResult { Result = true, Data = new EntityBiz<CertOwner>().FastFindWhere("CertId", certId) };
        }

        public SysActionResult GetDictionaryDatas(string where)
        {
            var list = DataFacade.CurrentSession.CreateSQLQuery("select {dicdata.*} from DictionaryData dicdata where dicdata.InRecycleBin = 0 " + where)
                .AddEntity("dicdata", typeof(DictionaryData)).List<DictionaryData>();
            return new SysActionResult { Result = true, Data = list };
        }

        public Project GetProject(long? id) { return new EntityBiz<Project>().FindById(id); }
        public Customer GetCustomer(decimal id) { return new EntityBiz<Customer>().FindById((long)id); }
        public Contract GetContract(decimal id) { return new EntityBiz<Contract>().FindById((long)id); }
        public DictionaryData GetDictionaryData(long id) { return new EntityBiz<DictionaryData>().FindById(id); }
        public PhaseProblemRecords GetPPR(long id) { return new EntityBiz<PhaseProblemRecords>().FindById(id); }

        public SysActionResult UpdateSubscriptions(Models.Entity.Subscription business) { return Save(business); }
        public SysActionResult UpdateContract(Contract contract) { return Save(contract); }
        public SysActionResult UpdateDictionaryData(DictionaryData data) { return Save(data); }
        public SysActionResult SavePhaseProblemRecords(PhaseProblemRecords record) { return Save(record); }

        public SysActionResult DeleteSubscriptions(decimal id) { return Delete<Models.Entity.Subscription>(id); }
        public SysActionResult DeleteContract(decimal id) { return Delete<Contract>(id); }
        public SysActionResult DeleteDictionaryData(long id) { return Delete<DictionaryData>(id); }
    }
}

namespace MELVABEX.Utils.Helper
{
    public static class NameUtility
    {
        public static string GetPropertyString<T>(Expression<Func<T, object>> property)
        {
            var body = property.Body is UnaryExpression ? ((UnaryExpression)property.Body).Operand : property.Body;
            return ((MemberExpression)body).Member.Name;
        }
    }
}
