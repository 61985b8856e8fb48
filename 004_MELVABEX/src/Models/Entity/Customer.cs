using System;
using System.Collections.Generic;
using System.Linq;

namespace MELVABEX.Models.Entity
{
    public class Customer : Basic<long>
    {
        public virtual DateTime? LastSign { get; set; }
        public virtual string Name { get; set; }
        public virtual int ContractCount { get; set; }
        public virtual long? Owner { get; set; }
        /// <summary>Whom the customer belongs to (ToolsController.BulkImports's imports set CD; the value is chosen here).</summary>
        public virtual long? Belong { get; set; }
        public static class CustomerBelong { public const long CD = 1; }
        public virtual DateTime? OwnerTime { get; set; }
        public virtual int OwnerType { get; set; }
        public virtual int? State { get; set; }
        public virtual long? StateGrade { get; set; }
        public virtual IList<long> ShareTo { get; set; }
        public virtual IList<Contacts> Contacts { get; set; }
        public virtual int Type { get; set; }
        public virtual long? CompanyCountryId { get; set; }
        public virtual long? CompanyProvinceId { get; set; }
        public virtual long? CompanyCityId { get; set; }
        public virtual long? CompanyAreaId { get; set; }
        /// <summary>The district of the address (CustomerController.CreateAssignImport's new customer).</summary>
        public virtual long? AreaDis { get; set; }
        public virtual DateTime? FirstSign { get; set; }
        public virtual DateTime? DocumentaryDate { get; set; }
        public virtual DateTime? LastVisit { get; set; }
        /// <summary>Start of the private protection count: released once CustomerProtectDays pass unsigned.</summary>
        public virtual DateTime? IwCountTime { get; set; }
        /// <summary>The customer's relevance, owner's condition and owning department as a clue's row shows them (MarketController.FormPages).</summary>
        public virtual string Relevance { get; set; }
        public virtual string ConditionOwnerEmp { get; set; }
        public virtual Group OwnerGroup { get; set; }

        /// <summary>Owner type of the centre-expert pool (专管), whose customers get service rows (BaseController.CustomerTasks).</summary>
        public const int CENTEREXPERTOWNERTYPE = 2;

        /// <summary>Owner type of a customer in a user's own (private) pool.</summary>
        public const int PERSONOWNERTYPE = 0;

        /// <summary>Owner type of the company pool: the type between the private (0) and centre-expert (2) pools.</summary>
        public const int COMPANYTYPE = 1;

        /// <summary>Type of the customers of the public pool (国际区), which `CustomerController.DetailParsing` keeps from being transferred: no file gives
        /// its value, chosen here after the owner types above.</summary>
        public const int INTERNATIONALTYPE = 3;

        /// <summary>
        /// Releases the customer from its owner to the public pool (国际区) after protectDays without a
        /// signing; the protection count stops. Saved through Repository.
        /// </summary>
        public virtual void MoveToInternational(int protectDays)
        {
            new InternationalWaters { Customer = this, FormerOwner = Owner, AddTime = DateTime.Now, Repository = Repository }.Save();
            Owner = null;
            OwnerTime = DateTime.Now;
            IwCountTime = null;
            Update();
        }

        /// <summary>Puts the customers of ids in the centre-expert pool and saves each of them.</summary>
        public virtual void MoveToCenterExpert(long? operatorId, string operatorName, IList<long> ids)
        {
            foreach (var id in ids ?? new List<long>())
            {
                var customer = GetRepository().FindById(typeof(Customer), id) as Customer;
                if (customer == null) continue;
                customer.MoveToCenterExpert(operatorId, operatorName);
                GetRepository().Update(customer);
            }
        }
        /// <summary>Puts the customer in the centre-expert pool; the caller saves it.</summary>
        public virtual void MoveToCenterExpert(long? operatorId, string operatorName)
        {
            OwnerType = CENTEREXPERTOWNERTYPE;
            OwnerTime = DateTime.Now;
        }
        /// <summary>Takes the customers of ids out of the centre-expert pool, back to their owner's private pool, and saves each.</summary>
        public virtual void MoveOutCenterExpert(long? operatorId, string operatorName, IList<long> ids)
        {
            foreach (var id in ids ?? new List<long>())
            {
                var customer = GetRepository().FindById(typeof(Customer), id) as Customer;
                if (customer == null || customer.OwnerType != CENTEREXPERTOWNERTYPE) continue;
                customer.OwnerType = PERSONOWNERTYPE;
                customer.OwnerTime = DateTime.Now;
                GetRepository().Update(customer);
            }
        }
        /// <summary>Gives the customers of ids to the owner belongTo (a transfer), and saves each.</summary>
        public virtual void ChangeBelongTo(IList<long> ids, long belongTo, string remark, long operatorId)
        {
            foreach (var id in ids ?? new List<long>())
            {
                var customer = GetRepository().FindById(typeof(Customer), id) as Customer;
                if (customer == null) continue;
                customer.Owner = belongTo;
                customer.OwnerTime = DateTime.Now;
                GetRepository().Update(customer);
            }
        }

        /// <summary>Shares each customer (key) with the members of its list (they replace the ones it had), and saves each.</summary>
        public virtual void ShareCustomerTo(IDictionary<long, IList<long>> shares)
        {
            foreach (var share in shares)
            {
                var customer = GetRepository().FindById(typeof(Customer), share.Key) as Customer;
                if (customer == null) continue;
                customer.ShareTo = share.Value.Distinct().ToList();
                GetRepository().Update(customer);
            }
        }
        /// <summary>The customer module (resource id) of each category: a customer's rights are those of its module.</summary>
        public static readonly Dictionary<long, long> DictRes = new Dictionary<long, long>
        {
            { 10107, 1020100 }, { 10103, 1020200 }, { 10131, 1020300 }, { 10132, 1020400 },
            { 10133, 1020500 }, { 10134, 1020600 }, { 10135, 1020700 }, { 11170, 1020800 },
        };

        /// <summary>The module of the customer's category (1020000, the customer module, for any other).</summary>
        public virtual long GetResourceId()
        {
            return SuperiorCategoryId != null && DictRes.ContainsKey(SuperiorCategoryId.Value) ? DictRes[SuperiorCategoryId.Value] : 1020000L;
        }

        /// <summary>The resource whose rights apply to the customer (that of its module).</summary>
        public virtual long AuthID
        {
            get { return GetResourceId(); }
        }

        public virtual long? SuperiorCategoryId { get; set; }
        public virtual long? CategoryId { get; set; }
        public virtual string CompanyTel1 { get; set; }
        public virtual string CompanyTel2 { get; set; }
        public virtual long? StageId { get; set; }
        public virtual long? MemberGrade { get; set; }
        /// <summary>Not stored: the name of its member grade (ProductController.ProductMaintenance).</summary>
        public string MemberGradeDisplay;
        public virtual int? Nature { get; set; }
        public virtual long? BusinessType { get; set; }
        public virtual long? ServiceLabel { get; set; }
        public virtual long? SupplierLevel { get; set; }
        public virtual long? ChannelArea { get; set; }
        // The customer page of the market (MarketController.PageNavigation): contact phone, who accepted it and when, source and kind codes, the specialist owner, birthday.
        public virtual string ContactTel { get; set; }
        public virtual long? Acceptor { get; set; }
        public virtual DateTime? AcceptTime { get; set; }
        public virtual string CustomerSource { get; set; }
        public virtual string CustomerSpec { get; set; }
        public virtual long? CustomerOwner { get; set; }
        public virtual DateTime? Birthday { get; set; }
        public virtual CustomerOwnerFrom? OwnerFrom { get; set; }
        public virtual Customer Parent { get; set; }
        public virtual bool IsOpen { get; set; }
        public virtual bool IsOpenWx { get; set; }
        public virtual string Email { get; set; }
        public virtual string QQ { get; set; }
        public virtual string Wangwang { get; set; }
        public virtual string Code { get; set; }
        /// <summary>The contact shown first for the customer (its IsFirst contact).</summary>
        public virtual Contacts FirstContacts { get; set; }
        /// <summary>The name's first character and its first letter in pinyin (the customer import sets them).</summary>
        public virtual string FirstName { get; set; }
        public virtual string FirstNameLetter { get; set; }
        /// <summary>The add form's contact name, decision maker and contact role (its first contact's), extended values, service labels, last editor and department (CustomerController.ValidateAndSave).</summary>
        public virtual string ContactorName { get; set; }
        public virtual bool IsDecisionMaker { get; set; }
        public virtual long? ContactRole_cus { get; set; }
        public virtual IDictionary<string, string> Expandos { get; set; }
        public virtual IList<long> ServerLabel { get; set; }
        public virtual long? LastEditer { get; set; }
        public virtual long? DepartmentId { get; set; }
        /// <summary>The market representative and the lead status (a dictionary entry's id) the market dashboard reads.</summary>
        public virtual User MarketRepUser { get; set; }
        public virtual string LeadStatus { get; set; }
        /// <summary>The flows kept until the new customer is saved (a field: not stored).</summary>
        internal readonly MELVABEX.Controllers.FlowQueue FlowQueue;

        public Customer()
        {
            FlowQueue = new MELVABEX.Controllers.FlowQueue(this);
        }
        public virtual string IndustryBusiness { get; set; }
        /// <summary>The dictionary entries of the industry, relation, scale and source (ToolsController.CustomerCellMapping).</summary>
        public virtual long? IndustryId { get; set; }
        public virtual long? RelationId { get; set; }
        public virtual long? ScaleId { get; set; }
        public virtual long? SourceId { get; set; }
        /// <summary>The blacklist, status, privacy, data owner, type, sharing, life-cycle and question fields CustomerController.ListMergeImport reads.</summary>
        public virtual bool IsBlackList { get; set; }
        public virtual string StatusText { get; set; }
        public virtual long? StatusFieldId { get; set; }
        public virtual bool IsSecret { get; set; }
        public virtual string SecretReason { get; set; }
        public virtual long? DataOwnerId { get; set; }
        public virtual long? TypeFieldId { get; set; }
        public virtual int? ShareCountOnSameDay { get; set; }
        public virtual int? ShareDayKey { get; set; }
        public virtual string Data { get; set; }
        public virtual CustomerLifeCycle LifeCycle { get; set; }
        public virtual int MyQuestionCount { get; set; }
        /// <summary>The type, company kind and gender entries, names, spellings, address, contact, deal and sales-protection fields (CustomerController.SearchImportExport).</summary>
        public virtual DictionaryData Dictionary { get; set; }
        public virtual DictionaryData IsCompany { get; set; }
        public virtual DictionaryData Gender { get; set; }
        public virtual string AliasName { get; set; }
        public virtual string RefName { get; set; }
        public virtual string SpellAll { get; set; }
        public virtual string ShortSpell { get; set; }
        public virtual string Credentials { get; set; }
        public virtual string Country { get; set; }
        public virtual string Province { get; set; }
        public virtual string City { get; set; }
        public virtual DateTime? UpdateTime { get; set; }
        public virtual DateTime? LastActiveTime { get; set; }
        public virtual long? SaleUnitId { get; set; }
        public virtual SendStatus? SendStatus { get; set; }
        public virtual long? ProductId { get; set; }
        public virtual string AutoContactType { get; set; }
        public virtual DateTime? AutoContactTime { get; set; }
        public virtual string ContactUser { get; set; }
        public virtual DateTime? ContactDate { get; set; }
        public virtual string ContactContent { get; set; }
        public virtual int? ContactTimes { get; set; }
        public virtual bool? IsDealed { get; set; }
        public virtual string DealUser { get; set; }
        public virtual DateTime? DealedTime { get; set; }
        public virtual string DealResult { get; set; }
        public virtual bool? IsRetail { get; set; }
        public virtual User ProtectUser { get; set; }

        /// <summary>The time the sales protection counts from: no file says it.</summary>
        public virtual DateTime? AddProtect()
        {
            throw new NotSupportedException();
        }
    }
}
