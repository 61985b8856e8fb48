/*
 * Exposes the market controller's real-estate endpoints, all backed by the marketFacade field.
 * List actions fetch a collection, then attach an OnParseEntity handler that adds a "Val" object
 * (the Id plus a few extra or looked-up fields) to each entity's JSON as the result is serialized.
 * Update actions read the request body through GetJson and the Get* helpers, build or load an
 * entity and hand it to the facade. Delete actions pass an Id from the body. Dictionary updates
 * and deletes first check the user's authorization.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;
using Spring.Context.Support;
using System;
using System.Web;
using System.Web.Mvc;
using NHibernate.Criterion;
using System.Web.UI;
using NHibernate;
using NHibernate.Transform;
using Brivenex.QDF.Core;

namespace MELVABEX.Controllers
{
    using Business = MELVABEX.Models.Entity.Subscription;

    public partial class MarketController :BaseController
    {
        #region 楼盘/车库
        /// <summary>
        /// Fetches buildings, then attaches a handler that runs later, while the result is
        /// serialized. For each entity the handler adds a "Val" object that holds only the
        /// building's Id.
        /// </summary>
        public ActionResult Building()
        {
            
            SysActionResult ret = marketFacade.GetBuildings();
            ret.OnParseEntity += (sender, args) =>
            {
                // The event also fires with other PropName values. Returning early means "Val" is
                // added only on the entity-level event.
                if (args.PropName != ParseEventArgs.Entity) return;
                // The handler reads every entity as a Building; `as` gives null for any other
                // type.
                Building emp = args.Entity as Building;
                var data = new JObject();
                data.Add("Id", emp.Id);
                args.JObject.Add("Val", data);
            };
            return ret;


        }

        /// <summary>
        /// Same pattern over GetBuildingItems, whose entities are read as NewProd; "Val" carries
        /// the Id only.
        /// </summary>
        public ActionResult NewProds()
        {

            SysActionResult ret = marketFacade.GetBuildingItems();
            ret.OnParseEntity += (sender, args) =>
            {
                if (args.PropName != ParseEventArgs.Entity) return;
                NewProd emp = args.Entity as NewProd;
                var data = new JObject();
                data.Add("Id", emp.Id);
                args.JObject.Add("Val", data);
            };
            return ret;


        }

        /// <summary>
        /// Projects follow the same pattern, with only the Id in "Val".
        /// </summary>
        public ActionResult Projects()
        {

            SysActionResult ret = marketFacade.GetProjects();
            ret.OnParseEntity += (sender, args) =>
            {
                if (args.PropName != ParseEventArgs.Entity) return;
                Project emp = args.Entity as Project;
                var data = new JObject();
                data.Add("Id", emp.Id);
                args.JObject.Add("Val", data);
            };
            return ret;


        }

        /// <summary>
        /// Besides the Id, "Val" copies the remarks, rental price and sale price, so clients get
        /// pricing without a second request.
        /// </summary>
        public ActionResult Stbs()
        {

            SysActionResult ret = marketFacade.GetStbs();
            ret.OnParseEntity += (sender, args) =>
            {
                if (args.PropName != ParseEventArgs.Entity) return;
                Stb emp = args.Entity as Stb;
                var data = new JObject();
                data.Add("Id", emp.Id);
                data.Add("Remarks", emp.Remarks);//备注
                data.Add("RentalPricing", emp.RentalPricing);//租赁价格
                data.Add("SellPricing", emp.SellPricing);//销售价格
                
                args.JObject.Add("Val", data);
            };
            return ret;

        }
        #endregion

        #region 业主
        /// <summary>
        /// Owners follow the same pattern, with only the Id in "Val".
        /// </summary>
        public ActionResult Owners()
        {
            SysActionResult ret = marketFacade.GetOwners();
            ret.OnParseEntity += (sender, args) =>
            {
                if (args.PropName != ParseEventArgs.Entity) return;
                Owner emp = args.Entity as Owner;
                var data = new JObject();
                data.Add("Id", emp.Id);
                args.JObject.Add("Val", data);
            };
            return ret;


        }
        #endregion
       
        #region 客户
        /// <summary>
        /// Customers follow the same pattern, with only the Id in "Val".
        /// </summary>
        public ActionResult Customers()
        {

            SysActionResult ret = marketFacade.GetCustomers();
            ret.OnParseEntity += (sender, args) =>
            {
                if (args.PropName != ParseEventArgs.Entity) return;
                Customer emp = args.Entity as Customer;
                var data = new JObject();
                data.Add("Id", emp.Id);
                args.JObject.Add("Val", data);
            };
            return ret;
        }
        #endregion

        #region 证件
        /// <summary>
        /// Adds the parent project's name to each certificate through a separate facade lookup, one
        /// call per certificate that has a positive ParentId.
        /// </summary>
        public ActionResult Certificates()
        {

            SysActionResult ret = marketFacade.GetCertificates();
            ret.OnParseEntity += (sender, args) =>
            {
                if (args.PropName != ParseEventArgs.Entity) return;
                Certificate emp = args.Entity as Certificate;
                var data = new JObject();

                data.Add("Id", emp.Id);
                var p = emp.ParentId;
                // Example: ParentId 15 calls GetProject(15) and writes that project's Name as
                // ParentName. A ParentId of 0 or less writes "" instead, so the ParentName key is
                // present either way.
                if (p > 0)
                {
                    var b = marketFacade.GetProject(p);
                    data.Add("ParentName", b.Name);
                }
                else
                {
                    data.Add("ParentName", "");
                }
                args.JObject.Add("Val", data);
            };
            return ret;

        }
        #endregion

        #region 新-物业/车库
        /// <summary>
        /// Households add ContractNum to "Val" next to the Id.
        /// </summary>
        public ActionResult HouseHolds()
        {

            SysActionResult ret = marketFacade.GetHouseHolds();
            ret.OnParseEntity += (sender, args) =>
               {
                   if (args.PropName != ParseEventArgs.Entity) return;
                   HouseHold emp = args.Entity as HouseHold;
                   var data = new JObject();
                   data.Add("Id", emp.Id);
                   data.Add("ContractNum", emp.ContractNum);
                   args.JObject.Add("Val", data);
               };
            return ret;
        }
        #endregion

        #region 业主证
        /// <summary>
        /// Certificate owners follow the same pattern, with only the Id in "Val".
        /// </summary>
        public ActionResult CertOwners()
        {

            SysActionResult ret = marketFacade.GetCertOwners();
            ret.OnParseEntity += (sender, args) =>
            {
                if (args.PropName != ParseEventArgs.Entity) return;
                CertOwner emp = args.Entity as CertOwner;
                var data = new JObject();
                data.Add("Id", emp.Id);
                args.JObject.Add("Val", data);

            };
            return ret;
        }

        /// <summary>
        /// A certId of 0 or less returns BadRequest with the received value and never reaches the
        /// facade.
        /// </summary>
        public ActionResult GetCertOwnerbyCertId(long certId) {
            if (certId <= 0)
            {
                return BadRequest("参数[houseId]值不正确：" + certId);
            }

            SysActionResult ret = marketFacade.GetCertOwnerbyCertId(certId);
            // This action uses OnParseProp, which fires per property, unlike the list actions. The
            // handler skips any entity that is not a CertOwner and branches on the property name.
            ret.OnParseProp += (sender, args) =>
            {
                if (!(args.Entity is CertOwner)) return;
                // For the Id property, its value is used as a key to load a Role through
                // EntityBiz<Role>. That role's Name is added as "RoleName"; a null Id adds
                // nothing.
                if (args.PropName == "Id")
                {
                    var val = args.Val;
                    if (val == null) return;

                    // Unboxing with (long) needs the boxed value to be exactly a long; any other
                    // boxed numeric type throws InvalidCastException.
                    var role = new EntityBiz<Role>().FindById((long)val);
                    string roleName = role.Name;
                    args.JObject.Add("RoleName", roleName);
                }
                else if (args.PropName == "PeriodId")
                {
                    var val = args.Val;
                    string type = "";
                    if (val == null) return;
                    if (val.ToString() == "")
                    {
                        return;
                    }
                    // PeriodId is compared by its string form. "2687" and "2688" each map to a
                    // fixed label. Any other non-empty value still adds "PeriodName", with an
                    // empty string, while null or "" adds no key at all.
                    if (val.ToString() == "2687")
                    {
                        type = "抵押权人基本情况";
                    }
                    else if (val.ToString() == "2688")
                    {
                        type = "登记证明";
                    }
                    args.JObject.Add("PeriodName", type);
                }
            };

            return ret;
        }
        #endregion

        #region 认购书合同
        /// <summary>
        /// Builds a fresh Subscription from the body instead of loading the stored one. Any field
        /// not set here reaches UpdateSubscriptions at its default value.
        /// </summary>
        public ActionResult iUpdateSubscriptions()
        {
            //AttachmentItem,AttachmentAuditor,AttachmentAuditTime,AreaStarts,AreaEnds,PriceMins,PriceMaxs,TotalAmountMins,TotalAmountMaxs
            //SubscriptionDate,ContractDate,IsNet,IsMortages,TheAppointedDate,ParentId,BuildId,BuildName,HouseholdId,HouseholdName,CustomerId,CustomerName,OwnerId,OwnerName,Area,Price,TotalAmount,Offerprice,ReducePrice,NetDiscount,AttachmentVersion,AttachmentStatus,          
   
            Newtonsoft.Json.Linq.JObject data = GetJson();

            Business business = new Business();
            // Converting decimal to long truncates toward zero (an Id of 12.9 becomes 12) and
            // throws OverflowException outside long's range.
            business.Id = (long)GetDecimal(data, "Id");
            business.SubscriptionDate = GetDate(data, "SubscriptionDate");
            business.ContractDate = GetDate(data, "ContractDate");
           
            // The household, customer and owner ids are kept as decimals, each with the name sent
            // by the client, and no lookup checks that they match.
            business.HouseholdId = GetDecimal(data, "HouseholdId");
            business.HouseholdName = GetString(data, "HouseholdName");
            business.CustomerId = GetDecimal(data, "CustomerId");
            business.CustomerName = GetString(data, "CustomerName");
            business.OwnerId = GetDecimal(data, "OwnerId");
            business.OwnerName = GetString(data, "OwnerName");
            business.Attachment = GetString(data, "Attachment");
            business.Remarks = GetString(data, "Remarks");
            business.Area = GetDecimal(data, "Area");
            business.Price = GetDecimal(data, "Price");
            business.TotalAmount = GetDecimal(data, "TotalAmount");
            business.Offerprice = GetDecimal(data, "Offerprice");
            business.ReducePrice = GetDecimal(data, "ReducePrice");
            business.NetDiscount = GetDecimal(data, "NetDiscount");
            business.AttachmentVersion = GetDecimal(data, "AttachmentVersion");
            
         
            business.AttachmentStatus = GetDecimal(data, "AttachmentStatus");
            SysActionResult ret = marketFacade.UpdateSubscriptions(business);

            return ret;
        }
        /// <summary>
        /// Deletes by the body's Id, kept as a decimal and passed straight to the facade.
        /// </summary>
        public ActionResult iDeleteSubscriptions()
        {
            Newtonsoft.Json.Linq.JObject data = GetJson();

            decimal id = GetDecimal(data, "Id");

            SysActionResult ret = marketFacade.DeleteSubscriptions(id);
            return ret;
        }

        /// <summary>
        /// Unlike the subscription update, this loads the existing contract by the body's ParentId
        /// and overwrites only the fields below, so other stored fields are kept. The body's Id key
        /// is not read here.
        /// </summary>
        public ActionResult iUpdateContracts()
        {
            //IsOut,IsActive,IsNet,IsMortage,ParentId,BuildId,BuildName,HouseholdId,Area,Price,TotalAmount,Offerprice,ReducePrice,NetDiscount,AttachmentVersion,AttachmentStatus,
            Newtonsoft.Json.Linq.JObject data = GetJson();

            Contract contract = marketFacade.GetContract(GetDecimal(data, "ParentId"));
            // The body key "SignDate" feeds SignAContractDate.
            contract.SignAContractDate = GetDate(data, "SignDate");
            
            contract.HouseholdId = GetDecimal(data, "HouseholdId");
            contract.HouseholdName = GetString(data, "HouseholdName");
            
            // Customer is the entity loaded by CustomerId, while CustomerName comes separately
            // from the body, so the two come from different sources.
            contract.Customer = marketFacade.GetCustomer(GetDecimal(data, "CustomerId"));
            contract.CustomerName = GetString(data, "CustomerName");
            contract.OwnerId = GetDecimal(data, "OwnerId");
            contract.OwnerName = GetString(data, "OwnerName");
            contract.Remarks = GetString(data, "Remarks");
            contract.Area = GetDecimal(data, "Area");
            contract.Price = GetDecimal(data, "Price");
            // Body key "TotalAmount" maps to Amount, and "Attachment" to AttachmentContract on the
            // next lines.
            contract.Amount = GetDecimal(data, "TotalAmount");
            contract.Offerprice = GetDecimal(data, "Offerprice");
            contract.ReducePrice = GetDecimal(data, "ReducePrice");
            contract.NetDiscount = GetDecimal(data, "NetDiscount");
            contract.AttachmentVersion = GetDecimal(data, "AttachmentVersion");
            contract.AttachmentContract = GetString(data, "Attachment");

            contract.AttachmentStatus = GetDecimal(data, "AttachmentStatus");
            SysActionResult ret = marketFacade.UpdateContract(contract);

            return ret;
        }
        /// <summary>
        /// Deletes the contract whose Id is in the body; the decimal id goes unchanged to the
        /// facade.
        /// </summary>
        public ActionResult iDeleteContract()
        {
            Newtonsoft.Json.Linq.JObject data = GetJson();

            decimal id = GetDecimal(data, "Id");

            SysActionResult ret = marketFacade.DeleteContract(id);
            return ret;
        }
        #endregion

        #region x认购书合同-new
        /// <summary>
        /// Reads the same keys and calls the same facade method as iUpdateSubscriptions, so both
        /// routes produce the same Subscription.
        /// </summary>
        public ActionResult UpdateSubscriptions()
        {
            //AttachmentItem,AttachmentAuditor,AttachmentAuditTime,AreaStarts,AreaEnds,PriceMins,PriceMaxs,TotalAmountMins,TotalAmountMaxs
            //SubscriptionDate,ContractDate,IsNet,IsMortages,TheAppointedDate,ParentId,BuildId,BuildName,HouseholdId,HouseholdName,CustomerId,CustomerName,OwnerId,OwnerName,Area,Price,TotalAmount,Offerprice,ReducePrice,NetDiscount,AttachmentVersion,AttachmentStatus,          
            Newtonsoft.Json.Linq.JObject data = GetJson();
            Business business = new Business();
            business.Id = (long)GetDecimal(data, "Id");
            business.SubscriptionDate = GetDate(data, "SubscriptionDate");
            business.ContractDate = GetDate(data, "ContractDate");
            business.HouseholdId = GetDecimal(data, "HouseholdId");
            business.HouseholdName = GetString(data, "HouseholdName");
            business.CustomerId = GetDecimal(data, "CustomerId");
            business.CustomerName = GetString(data, "CustomerName");
            business.OwnerId = GetDecimal(data, "OwnerId");
            business.OwnerName = GetString(data, "OwnerName");
            business.Attachment = GetString(data, "Attachment");
            business.Remarks = GetString(data, "Remarks");
            business.Area = GetDecimal(data, "Area");
            business.Price = GetDecimal(data, "Price");
            business.TotalAmount = GetDecimal(data, "TotalAmount");
            business.Offerprice = GetDecimal(data, "Offerprice");
            business.ReducePrice = GetDecimal(data, "ReducePrice");
            business.NetDiscount = GetDecimal(data, "NetDiscount");
            business.AttachmentVersion = GetDecimal(data, "AttachmentVersion");
            business.AttachmentStatus = GetDecimal(data, "AttachmentStatus");
            SysActionResult ret = marketFacade.UpdateSubscriptions(business);

            return ret;
        }
        /// <summary>
        /// Same behaviour as iDeleteSubscriptions.
        /// </summary>
        public ActionResult DeleteSubscriptions()
        {
            Newtonsoft.Json.Linq.JObject data = GetJson();

            decimal id = GetDecimal(data, "Id");

            SysActionResult ret = marketFacade.DeleteSubscriptions(id);
            return ret;
        }

        /// <summary>
        /// Same load-then-overwrite flow as iUpdateContracts, keyed by ParentId.
        /// </summary>
        public ActionResult UpdateContract()
        {
            //IsOut,IsActive,IsNet,IsMortage,ParentId,BuildId,BuildName,HouseholdId,Area,Price,TotalAmount,Offerprice,ReducePrice,NetDiscount,AttachmentVersion,AttachmentStatus,
            Newtonsoft.Json.Linq.JObject data = GetJson();
            Contract contract = marketFacade.GetContract(GetDecimal(data, "ParentId"));

            contract.SignAContractDate = GetDate(data, "SignDate");

            contract.HouseholdId = GetDecimal(data, "HouseholdId");
            contract.HouseholdName = GetString(data, "HouseholdName");

            contract.Customer = marketFacade.GetCustomer(GetDecimal(data, "CustomerId"));
            contract.CustomerName = GetString(data, "CustomerName");
            contract.OwnerId = GetDecimal(data, "OwnerId");
            contract.OwnerName = GetString(data, "OwnerName");
            contract.Remarks = GetString(data, "Remarks");
            contract.Area = GetDecimal(data, "Area");
            contract.Price = GetDecimal(data, "Price");
            contract.Amount = GetDecimal(data, "TotalAmount");
            contract.Offerprice = GetDecimal(data, "Offerprice");
            contract.ReducePrice = GetDecimal(data, "ReducePrice");
            contract.NetDiscount = GetDecimal(data, "NetDiscount");
            contract.AttachmentVersion = GetDecimal(data, "AttachmentVersion");
            contract.AttachmentContract = GetString(data, "Attachment");

            contract.AttachmentStatus = GetDecimal(data, "AttachmentStatus");
            SysActionResult ret = marketFacade.UpdateContract(contract);

            return ret;
        }
        /// <summary>
        /// Same behaviour as iDeleteContract.
        /// </summary>
        public ActionResult DeleteContract()
        {
            Newtonsoft.Json.Linq.JObject data = GetJson();

            decimal id = GetDecimal(data, "Id");

            SysActionResult ret = marketFacade.DeleteContract(id);
            return ret;
        }
        #endregion

        #region 字典数据
        /// <summary>
        /// 字典子数据
        /// </summary>
        /// <returns></returns>
        public ActionResult DictionaryDatas()
        {
            // The request keys are taken from DictionaryDataEntityArgs members through NameUtility
            // rather than written as string literals.
            var Search = MELVABEX.Utils.Helper.NameUtility.GetPropertyString<DictionaryDataEntityArgs>(m => m.Search);
            var FilterType = MELVABEX.Utils.Helper.NameUtility.GetPropertyString<DictionaryDataEntityArgs>(m => m.FilterType);
            //查询条件
            var search = Request[Search];//查询内容
            // A Request value can be null. The string comparison and IsNullOrEmpty below both
            // handle that without throwing.
            var filterType = Request[FilterType];//查询类型

            string where = "";

            // Only filterType "1" with a non-empty search builds a filter; in every other case
            // where stays "". Single quotes are doubled before the text goes into the LIKE
            // literal, so "O'Neil" becomes like '%O''Neil%'.
            if (filterType == "1")//按字典数据查询
            {
                if (!string.IsNullOrEmpty(search))
                {
                    where = "and dicdata.data like '%" + search.Replace("'", "''") + "%'";
                }
            }
            // The where fragment goes to the facade as raw text and starts with "and".
            SysActionResult ret = marketFacade.GetDictionaryDatas(where);
            ret.OnParseEntity += (sender, args) =>
            {
                if (args.PropName != ParseEventArgs.Entity) return;
                DictionaryData emp = args.Entity as DictionaryData;
                var data = new JObject();
                data.Add("Id", emp.Id);
                args.JObject.Add("Val", data);
            };
            return ret;
        }

        /// <summary>
        /// Id and ParentId are read with GetIntMust, while Sort is read with GetLong and narrowed
        /// to int further down.
        /// </summary>
        public ActionResult UpdateDictionaryData(MemberShip user)
        {
            Newtonsoft.Json.Linq.JObject data = GetJson();

            long id = GetIntMust(data, "Id");
            string code = GetString(data, "Code");
            string text = GetString(data, "Data");
            long pid = GetIntMust(data, "ParentId");
            long sort = GetLong(data, "Sort");
            string remarks = GetString(data, "Remarks");
            string attachment = GetString(data, "Attachment");

            DictionaryData dicData = new DictionaryData();
            dicData.Id = id;
            dicData.Code = code;
            dicData.Data = text;
            dicData.ParentId = pid;

            dicData.Sort = (int)sort;
            dicData.Remarks = remarks;
            dicData.Attachment = attachment;
            // Authorization uses code 1000201, scoped to the ParentId sent in the body. When it
            // fails, a result with Result = false is returned and the facade is not called.
            SysActionResult ret = user.HasAuthorize(1000201, pid) ? marketFacade.UpdateDictionaryData(dicData) : new SysActionResult { Result = false };

            return ret;
        }

        public ActionResult DeleteDictionaryData(MemberShip user)
        {
            Newtonsoft.Json.Linq.JObject data = GetJson();

            long id = GetIntMust(data, "Id");

            // Loads the stored row first, so the permission check uses its saved ParentId rather
            // than client data. A missing row fails without calling delete, and a null ParentId is
            // checked as 0.
            DictionaryData existing = marketFacade.GetDictionaryData(id);
            SysActionResult ret = existing != null && user.HasAuthorize(1000201, existing.ParentId ?? 0) ? marketFacade.DeleteDictionaryData(id) : new SysActionResult { Result = false };
            return ret;
        }
        #endregion

        #region 交房异常问题记录
        /// <summary>
        /// Adds the phase type's dictionary Code and Data to "Val" when PhaseTypeId is set, at one
        /// dictionary lookup per record.
        /// </summary>
        public ActionResult PhaseProblemRecords()
        {

            SysActionResult ret = marketFacade.GetPhaseProblemRecords();
            ret.OnParseEntity += (sender, args) =>
            {
                if (args.PropName != ParseEventArgs.Entity) return;
                PhaseProblemRecords emp = args.Entity as PhaseProblemRecords;
                var data = new JObject();
                data.Add("Id", emp.Id);

                //交房类型
                if (emp.PhaseTypeId != null)
                {

                    // GetDictionaryData's result is read directly, so the stored dictionary row is
                    // expected to exist.
                    DictionaryData phaseTypes = marketFacade.GetDictionaryData((long)emp.PhaseTypeId);
                    data.Add("PhaseTypeIdCode", phaseTypes.Code);
                    data.Add("PhaseTypeIdText", phaseTypes.Data);
                }

                args.JObject.Add("Val", data);
            };
            return ret;

        }

        /// <summary>
        /// Builds a new record from the body. A positive Id takes the edit path: the stored record
        /// is loaded first and compared with the incoming one before saving.
        /// </summary>
        public ActionResult UpdatePhaseProblemRecords()
        {
            Newtonsoft.Json.Linq.JObject data = GetJson();

            PhaseProblemRecords emp = new PhaseProblemRecords();

            emp.Id = GetLong(data, "Id");
            emp.HouseholdId = GetLong(data, "HouseholdId");
            emp.ContractId = GetLong(data, "ContractId");
            emp.PhaseDate = GetDate(data, "PhaseDate");
            emp.PhaseTypeId = GetLong(data, "PhaseTypeId");
            emp.ProblemType = GetString(data, "ProblemType");
            emp.ProblemDesc = GetString(data, "ProblemDesc");
            emp.SolveState = GetInt(data, "SolveState");
            emp.SolveDate = GetDate(data, "SolveDate");
            emp.SolveMethod = GetString(data, "SolveMethod");
            emp.ReqEnterpriseState = GetInt(data, "ReqEnterpriseState");
            emp.ReqEnterpriseDate = GetDate(data, "ReqEnterpriseDate");
            emp.ReqEnterpriseMethod = GetString(data, "ReqEnterpriseMethod");
            emp.CustomerState = GetInt(data, "CustomerState");
            emp.Phonevisit4Pdate = GetDate(data, "Phonevisit4Pdate");
            emp.CustomerFeedback = GetString(data, "CustomerFeedback");
            emp.CustomerFeedbackDate = GetDate(data, "CustomerFeedbackDate");
            emp.Remark = GetString(data, "Remark");

            // An Id of 0 or less skips the load and comparison and goes straight to
            // SavePhaseProblemRecords.
            if (emp.Id > 0)//修改
            {
                PhaseProblemRecords oldemp = marketFacade.GetPPR(emp.Id);

                // Passes the old record, the new record and the current user, taken as a
                // RolePrincipal (null if the principal is of another type), to the field-logging
                // helper. This runs before the save, so the old record is read before it is
                // overwritten.
                var isok = Util.PhaseProblemRecordsLogFields(oldemp, emp, (HttpContext.User as System.Web.Security.RolePrincipal));
            }

            // Saving happens on both paths, after any logging step.
            SysActionResult ret = marketFacade.SavePhaseProblemRecords(emp);
            return ret;
        }
        #endregion
    }
}
