using System;
using System.Linq;
using System.Reflection;
using Brivenex.QDF.IDAL;
using Common.Logging;
using MELVABEX.Models.Entity;
using MELVABEX.Models.Exceptions;
using MELVABEX.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// The record layer ProductController.StockBills calls: a record saved from posted JSON with a step before and after the
    /// save, a record's listed request values handed to property handlers, a right of a sub-system at a level.
    /// Answers are the piece's own form: {"Success":true} (with the record's Id), else {"Success":false,"Message":…}.
    /// </summary>
    public partial class ProductController
    {
        private static readonly ILog logger = LogManager.GetLogger("MELVABEX");

        /// <summary>The application's query factory for this request and member, as the action binder gives it.</summary>
        private ICBCRMQueryFactory RequestFactory()
        {
            var factory = MELVABEXAppContext.GetQueryFactory();
            factory.ControllerContext = ControllerContext;
            factory.MemberShip = MELVABEXSessionManager.Identity(null);
            return factory;
        }

        /// <summary>The member's right of a sub-system's module at a level (the record id is not a right's data).</summary>
        public bool CheckHasAuth(long subSystem, OpLevel level, long id)
        {
            var member = MELVABEXSessionManager.Identity(null);
            return member != null && member.HasAuthorize(subSystem + (long)level, 0, AuthCheckBehavior.Return);
        }

        public ITranRepository CreateBaseDao()
        {
            return RequestFactory().Repository;
        }

        /// <summary>The stored entity a record type is saved under (a bill class of the pages under the project's bill).</summary>
        private static string EntityName(Type type)
        {
            while (type.Namespace != typeof(Basic<long>).Namespace)
                type = type.BaseType;
            return type.FullName;
        }

        private static string Answer(bool success, string message, object id)
        {
            var ret = new JObject { { "Success", success } };
            if (message != null) ret.Add("Message", message);
            if (id != null) ret.Add("Id", JToken.FromObject(id));
            return ret.ToString(Formatting.None);
        }

        /// <summary>Saves the posted record (the record of <paramref name="id"/> when given, else a new one) with the step before and after the save.</summary>
        public string Basic_ModelSave<T>(string id, string jsondata, Action<T, ICBCRMQueryFactory> beforeSave, Action<T, ICBCRMQueryFactory> afterSave, Func<string, T> parse) where T : Basic<long>
        {
            try
            {
                var factory = RequestFactory();
                var model = parse != null ? parse(jsondata) : Bind<T>(JToken.Parse(jsondata ?? "{}"), id);
                SaveOne(factory, model, id, beforeSave, afterSave);
                return Answer(true, null, model.Id);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return Answer(false, ex.Message, null);
            }
        }

        /// <summary>Saves the posted records: an array, each new or of its Id, or one record of <paramref name="id"/>.</summary>
        public string Basic_ModelArraySave<T>(string id, string jsondata, Action<T, ICBCRMQueryFactory> beforeSave, Action<T, ICBCRMQueryFactory> afterSave) where T : Basic<long>
        {
            try
            {
                var factory = RequestFactory();
                var token = JToken.Parse(jsondata ?? "[]");
                var models = token is JArray ? token.Select(item => Bind<T>(item, null)).ToArray() : new[] { Bind<T>(token, id) };
                foreach (var model in models)
                    SaveOne(factory, model, token is JArray ? null : id, beforeSave, afterSave);
                return Answer(true, null, models.Select(m => m.Id).ToArray());
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return Answer(false, ex.Message, null);
            }
        }

        /// <summary>
        /// The posted record: for a stored id (<paramref name="id"/>, else the posted Id) the stored record with the posted
        /// fields applied, as the site's binder binds a posted entity; else a new record of the posted fields.
        /// </summary>
        private static T Bind<T>(JToken posted, string id) where T : Basic<long>
        {
            long key;
            if (!long.TryParse(id, out key) || key <= 0)
                key = (long?)posted["Id"] ?? 0;
            var session = Models.DataFacade.CurrentSession;
            var stored = key > 0 ? session.Get(EntityName(typeof(T)), key) : null;
            if (stored == null)
                return posted.ToObject<T>();
            var model = (T)MELVABEXModelBinder.CopyStored(stored, Activator.CreateInstance<T>(), session);
            JsonConvert.PopulateObject(posted.ToString(), model);
            return model;
        }

        private void SaveOne<T>(ICBCRMQueryFactory factory, T model, string id, Action<T, ICBCRMQueryFactory> beforeSave, Action<T, ICBCRMQueryFactory> afterSave) where T : Basic<long>
        {
            long key;
            if (long.TryParse(id, out key) && key > 0)
                model.Id = key;
            if (beforeSave != null)
                beforeSave(model, factory);
            if (model.Id > 0)
                factory.Repository.Update(model, EntityName(typeof(T)), null);
            else
            {
                model.AddBy = factory.MemberShip == null ? null : factory.MemberShip.Current;
                model.AddTime = DateTime.Now;
                factory.Repository.Save(model, null, EntityName(typeof(T)));
            }
            factory.Repository.SubmitChange();
            if (afterSave != null)
            {
                afterSave(model, factory);
                factory.Repository.SubmitChange();
            }
        }

        /// <summary>
        /// The record of the request's id (a new one without) and the request's values of the listed properties: each is
        /// handed to the handler, then a listed property of the record the handler did not answer is answered with the
        /// record's value. The answer is the object so written.
        /// </summary>
        public string Basic_ModelOpt<T>(string props, EntityOptSet opt) where T : Basic<long>, new()
        {
            var factory = RequestFactory();
            long id;
            T model = null;
            if (long.TryParse(Request["id"], out id))
                model = factory.Create<T>(false).FirstOrDefault(p => p.Id.Equals(id));
            model = model ?? new T();
            var ret = new JObject();
            foreach (var name in props.Split(','))
            {
                var prop = typeof(T).GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (opt != null && opt.OnParseProp != null)
                    opt.OnParseProp(this, new ParsePropEventArgs(model, ret, Request[name], name, prop));
                if (prop != null && ret[name] == null)
                {
                    var value = prop.GetValue(model);
                    ret.Add(name, value == null ? JValue.CreateNull() : JToken.FromObject(value));
                }
            }
            return ret.ToString(Formatting.None);
        }
    }

    /// <summary>The handlers of a record's listed properties (ProductController.Basic_ModelOpt).</summary>
    public class EntityOptSet
    {
        public EventHandler<ParsePropEventArgs> OnParseProp { get; set; }
    }

    /// <summary>Books an outbound bill's waiting lines out of the stock through one repository.</summary>
    public class SafeDbProxy
    {
        private readonly ITranRepository repository;

        public SafeDbProxy(ITranRepository repository)
        {
            this.repository = repository;
        }

        /// <summary>The bill of that id turned final (its waiting lines taken out of the stock); a remark, when given, is written on it.</summary>
        public void SaveOutWork(long billId, string remark)
        {
            var bill = (StorageOutAndInBill)repository.FindById(typeof(StorageOutAndInBill), billId);
            if (bill == null)
                throw new MELVABEXException("出库单不存在");
            bill.SetRepository(repository);
            bill.ChangeToFinalState();
            if (!string.IsNullOrEmpty(remark))
                bill.Remark = remark;
            repository.Update(bill);
            repository.SubmitChange();
        }
    }
}
