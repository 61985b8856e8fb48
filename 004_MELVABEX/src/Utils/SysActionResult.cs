/*
 * Turns an MVC action's outcome into a JSON reply: an envelope of result flag, code and message,
 * an optional count, and the data. The data is walked by reflection: objects and dictionaries go
 * through WriteObj, lists through ParseEnumerable, and pager collections through ParsePagers. Each
 * entity, list and property is first offered to the subscribed handlers, which may write their own
 * JSON and set Handled to stop the default writing. ExecuteResult, LoadModel and Represent add the
 * three built-in property handlers after any a caller added, so the caller's handlers run first.
 * The other members are aliases of Result, Message and Data, and events that record services raise
 * around saving and operations.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Models.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;

namespace MELVABEX.Utils
{
    /// <summary>
    /// An ActionResult whose state (Result, Code, Message, Data, Count and the handler chains) is
    /// filled in by the action and read once when MVC calls ExecuteResult.
    /// </summary>
    public class SysActionResult : ActionResult
    {
        // The same reply keys, content type and date format as SysActionResult2's.
        public static readonly string CONTENTTYPE = SysActionResult2.CONTENTTYPE;
        public static readonly string RESULT = SysActionResult2.RESULT;
        public static readonly string MESSAGE = SysActionResult2.MESSAGE;
        public static readonly string CODE = SysActionResult2.CODE;
        public static readonly string DATA = SysActionResult2.DATA;
        public static readonly string DEFAULTDATEFORMAT = SysActionResult2.DEFAULTDATEFORMAT;
        /// <summary>
        /// The name of the pager property that ParsePagers leaves out of the pager's plain values,
        /// because its items are written as an array by the nested property handling.
        /// </summary>
        private static readonly string SOURCE = "Source";
        private static readonly string DATAPROP = SysActionResult2.DATA;
        /// <summary>
        /// The full name of the open generic pager interface (its name ends in the backtick-arity
        /// form), so Type.GetInterface by name finds it on any closed pager type.
        /// </summary>
        private static readonly string IPAGERSINTERFACE = typeof(Brivenex.QDF.Core.Collections.IPagers<>).FullName;
        /// <summary>
        /// Property names equal to the repository interface's full name are marked handled and left
        /// out by ParsePagers and ParseComman.
        /// </summary>
        private static readonly string REPOSITORY = typeof(Brivenex.QDF.IDAL.IRepository).FullName;

        /// <summary>
        /// The backing delegate for OnParseEntity; SetParseEntity invokes it and PureData copies it
        /// from another result.
        /// </summary>
        private EventHandler<ParseEntityEventArgs> onParseEntity;
        public event EventHandler<ParseEntityEventArgs> OnParseEntity
        {
            // Combines the handler without a lock: it builds the combined delegate from a snapshot
            // and stores it only if the field still holds that snapshot, otherwise it retries with
            // the newer value.
            add
            {
                // The first snapshot; each retry uses the value CompareExchange returned, which is
                // the field's current content.
                EventHandler<ParseEntityEventArgs> onParseEntity = this.onParseEntity;
                EventHandler<ParseEntityEventArgs> events;
                do
                {
                    events = onParseEntity;
                    // Delegate.Combine with a null snapshot yields just the new handler, so the
                    // first subscriber needs no special case.
                    EventHandler<ParseEntityEventArgs> cevents = (EventHandler<ParseEntityEventArgs>)Delegate.Combine(events, value);
                    // CompareExchange returns what the field held before the call; equality with
                    // the snapshot means the store happened and the loop ends.
                    onParseEntity = System.Threading.Interlocked.CompareExchange(
                        ref this.onParseEntity,
                        cevents,
                        events);
                }
                while (onParseEntity != events);
            }
            // Takes the handler off with the same retry loop as add; removing a handler that is
            // not in the chain leaves the chain unchanged.
            remove
            {
                EventHandler<ParseEntityEventArgs> onParseEntity = this.onParseEntity;
                EventHandler<ParseEntityEventArgs> events;
                do
                {
                    events = onParseEntity;
                    // Delegate.Remove takes off the last occurrence of the handler, so a handler
                    // added twice must be removed twice.
                    EventHandler<ParseEntityEventArgs> cevents = (EventHandler<ParseEntityEventArgs>)Delegate.Remove(events, value);
                    onParseEntity = System.Threading.Interlocked.CompareExchange(
                        ref this.onParseEntity,
                        cevents,
                        events);
                }
                while (onParseEntity != events);
            }
        }
        /// <summary>
        /// The list handlers, raised by ParseEnumerable before it writes a list; a handler that
        /// sets Handled writes the list itself, or leaves it out.
        /// </summary>
        private EventHandler<ParseArrayEventArgs> onParseArray;
        public event EventHandler<ParseArrayEventArgs> OnParseArray
        {
            add
            {
                EventHandler<ParseArrayEventArgs> onParseArray = this.onParseArray;
                EventHandler<ParseArrayEventArgs> events;
                do
                {
                    events = onParseArray;
                    EventHandler<ParseArrayEventArgs> cevents = (EventHandler<ParseArrayEventArgs>)Delegate.Combine(events, value);
                    onParseArray = System.Threading.Interlocked.CompareExchange(
                        ref this.onParseArray,
                        cevents,
                        events);
                }
                while (onParseArray != events);
            }
            remove
            {
                EventHandler<ParseArrayEventArgs> onParseArray = this.onParseArray;
                EventHandler<ParseArrayEventArgs> events;
                do
                {
                    events = onParseArray;
                    EventHandler<ParseArrayEventArgs> cevents = (EventHandler<ParseArrayEventArgs>)Delegate.Remove(events, value);
                    onParseArray = System.Threading.Interlocked.CompareExchange(
                        ref this.onParseArray,
                        cevents,
                        events);
                }
                while (onParseArray != events);
            }
        }
        /// <summary>
        /// The property handlers, raised for every value written. The built-in ParsePagers,
        /// ParseObj and ParseComman join this chain when the result is written.
        /// </summary>
        private EventHandler<ParsePropEventArgs> onParseProp;
        public event EventHandler<ParsePropEventArgs> OnParseProp
        {
            add
            {
                EventHandler<ParsePropEventArgs> onParseProp = this.onParseProp;
                EventHandler<ParsePropEventArgs> events;
                do
                {
                    events = onParseProp;
                    EventHandler<ParsePropEventArgs> cevents = (EventHandler<ParsePropEventArgs>)Delegate.Combine(events, value);
                    onParseProp = System.Threading.Interlocked.CompareExchange(
                        ref this.onParseProp,
                        cevents,
                        events);
                }
                while (onParseProp != events);
            }
            remove
            {
                EventHandler<ParsePropEventArgs> onParseProp = this.onParseProp;
                EventHandler<ParsePropEventArgs> events;
                do
                {
                    events = onParseProp;
                    EventHandler<ParsePropEventArgs> cevents = (EventHandler<ParsePropEventArgs>)Delegate.Remove(events, value);
                    onParseProp = System.Threading.Interlocked.CompareExchange(
                        ref this.onParseProp,
                        cevents,
                        events);
                }
                while (onParseProp != events);
            }
        }
        /// <summary>
        /// The flag written first in the envelope; NotifyCompleted sets it to true.
        /// </summary>
        public bool Result { get; set; }
        public string Message { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// The value written under the data key; ExecuteResult picks how to write it from its
        /// runtime type.
        /// </summary>
        public object Data { get; set; }
        /// <summary>Result under the name the record services (SettingsController.SettlementSettings) use.</summary>
        public bool Success { get { return Result; } set { Result = value; } }
        /// <summary>The record a record service found or saved (also the data written).</summary>
        public object Entity { get { return entity; } set { entity = value; Data = value; } }
        /// <summary>
        /// Kept apart from Data: setting Entity also sets Data, but setting Data leaves Entity as
        /// it was.
        /// </summary>
        private object entity;
        /// <summary>The record, its members read by name.</summary>
        public dynamic Record { get { return Entity; } }
        /// <summary>A list a record service answers with, beside the data.</summary>
        public object Extra { get; set; }
        /// <summary>Lists shown with the answer, by name (ProductController.BillSaveHandlers reads "list"; not written out).</summary>
        public IDictionary<string, IEnumerable> AnyShow { get; } = new Dictionary<string, IEnumerable>();
        /// <summary>The property handlers subscribed so far, to be combined with others (ProductController.BillSaveHandlers).</summary>
        public EventHandler<ParsePropEventArgs> ParsePropHandlers() { return onParseProp; }
        /// <summary>ProductController.AppProducts's answer parts: the signed-in member's user (not written), the data, the values handed back and the page's values.</summary>
        [JsonIgnore, System.Web.Script.Serialization.ScriptIgnore]
        public object item { get; set; }
        /// <summary>
        /// An alias of Data, so setting result replaces the data written.
        /// </summary>
        public object result { get { return Data; } set { Data = value; } }
        public string[] back_args { get; set; }
        public object ViewBag { get; set; }

        /// <summary>The size of the whole list a page in Data is taken from, written before Data where it is set.</summary>
        public int? Count { get; set; }

        /// <summary>The handlers a page may take off before adding its own: the result subscribes its own when it is written (ExecuteResult), so none stands before.</summary>
        public void DefaultParseEntiryEvent(object sender, ParseEntityEventArgs args) { }

        /// <summary>
        /// An empty handler with the property-handler signature; it writes nothing and leaves
        /// Handled as it was.
        /// </summary>
        public void DefaultParsePropEvent(object sender, ParsePropEventArgs args) { }

        /// <summary>Hands the data back with the result (CustomerController.OpenSeaBinding).</summary>
        public SysActionResult WithExtraData(object data) { Data = data; return this; }
        /// <summary>The data written (a result's further data).</summary>
        public object ExResult { get { return Data; } set { Data = value; } }
        /// <summary>The data (ToolsController.CorrespondenceImport).</summary>
        public object Obj { get { return Data; } set { Data = value; } }
        /// <summary>
        /// An alias of Message.
        /// </summary>
        public string Msg { get { return Message; } set { Message = value; } }
        /// <summary>The result as the action's answer (ToolsController.CorrespondenceImport).</summary>
        public SysActionResult ToContent() { return this; }
        /// <summary>This result's data with its entity handlers: set on another result, that one writes them.</summary>
        [System.Web.Script.Serialization.ScriptIgnore]
        public object PureData
        {
            // Returns the result itself, not its data.
            get { return this; }
            // When given another result, takes its data and appends that result's entity handlers
            // to this one's chain; any other value simply becomes the data.
            set { var from = value as SysActionResult; if (from == null) { Data = value; return; } Data = from.Data; OnParseEntity += from.onParseEntity; }
        }

        /// <summary>
        /// Its converters are applied by both GetValue overloads to every value read for writing;
        /// the constructor adds the date converter.
        /// </summary>
        [JsonIgnore, System.Web.Script.Serialization.ScriptIgnore]
        public JsonSerializer JsonSerializer { get; set; }
        /// <summary>The application's query factory, for the handlers given to ToJson that read more records.</summary>
        [JsonIgnore, System.Web.Script.Serialization.ScriptIgnore]
        public ICBCRMQueryFactory Factory { get { return MELVABEXAppContext.GetQueryFactory(); } }
        /// <summary>An extra object handed along with the reply (not written).</summary>
        [JsonIgnore]
        public object ackExtObj { get; set; }
        /// <summary>Raised by the by-name entity requests (ToolsController.MessageTemplates) once the posted entity is saved, before the reply is written.</summary>
        public event EventHandler<EntityEventArgs> OnEntitySuccess;
        /// <summary>Raised by the by-name entity requests when the entity can't be read, saved or deleted; the reply carries args.Error's message.</summary>
        public event EventHandler<EntityEventArgs> OnEntityFail;
        /// <summary>
        /// Passes this result as the sender; nothing happens when no handler is subscribed.
        /// </summary>
        public void SetEntitySuccess(EntityEventArgs args) { if (OnEntitySuccess != null) OnEntitySuccess(this, args); }
        /// <summary>Raised for each record an operation (DataOperation.Execute) takes up, before it is deleted, moved or saved.</summary>
        public event EventHandler<OperationEventArgs> OnOperation;
        /// <summary>Raised when an operation's body reports its end (NotifyCompleted).</summary>
        public event EventHandler<OperationEventArgs> OnCompleted;
        /// <summary>
        /// The record itself is the sender and a fresh args object collects the verdict; the return
        /// is true only if some handler set Handled.
        /// </summary>
        public bool RaiseOperation(object model) { var args = new OperationEventArgs(); if (OnOperation != null) OnOperation(model, args); return args.Handled; }
        /// <summary>
        /// Result is set before the handlers run, so they already see the result as succeeded.
        /// </summary>
        public void NotifyCompleted() { Result = true; if (OnCompleted != null) OnCompleted(this, new OperationEventArgs()); }
        /// <summary>Hands the record to the OnOperation handlers and saves it once one has taken it up.</summary>
        public void AssembleModel(object model) { if (RaiseOperation(model)) Factory.NRepository.SaveOrUpdate(model); }
        /// <summary>Sets a named value of the answer's data (Data as a dictionary).</summary>
        public void SetData(string key, object value) { var data = Data as IDictionary<string, object>; if (data == null) Data = data = new Dictionary<string, object>(); data[key] = value; }
        /// <summary>Hands the linked records of T's records (the properties holding one entity) to the handler before they are written.</summary>
        public void ParseValidResult<T>(object validResult, Action<ParsePropEventArgs> onParseProp)
        {
            // This filter is subscribed now, before the built-in handlers join at write time, so
            // the given callback sees the value before ParseObj turns it into a nested object.
            OnParseProp += (sender, args) =>
            {
                // The type tested is the declared property type, else the runtime type of the
                // value, else string, which the next line filters out.
                var type = args.Property != null ? args.Property.PropertyType : args.Val != null ? args.Val.GetType() : typeof(string);
                // The callback is reached only for unhandled values on entities of type T whose
                // type is a class other than string and not a collection; for example, a property
                // holding a single linked record.
                if (args.Handled || !(args.Entity is T) || !type.IsClass || type == typeof(string) || typeof(IEnumerable).IsAssignableFrom(type)) return;
                onParseProp(args);
            };
        }
        /// <summary>
        /// Passes this result as the sender, like SetEntitySuccess.
        /// </summary>
        public void SetEntityFail(EntityEventArgs args) { if (OnEntityFail != null) OnEntityFail(this, args); }
        /// <summary>Hands a posted field to the OnParseProp handlers before it is set on the entity.</summary>
        public void ParseRequestProp(ParsePropEventArgs args) { SetParseProp(args); }
        /// <summary>A result whose data is the given object (the response is the one ExecuteResult writes to).</summary>
        public SysActionResult(object data, HttpResponseBase response = null) : this()
        {
            // The response argument is not kept; the response written to is the one ExecuteResult
            // receives.
            Data = data;
        }
        /// <summary>A result of the model with its property and entity handlers (FinancialAffairsController.ArapLedger).</summary>
        public SysActionResult(object data, EventHandler<ParsePropEventArgs> onProp, EventHandler<ParseEntityEventArgs> onEntity) : this(data)
        {
            // Subscribed in the constructor, these handlers stand ahead of the built-in ones added
            // at write time, so they can set Handled and replace the default output.
            OnParseProp += onProp;
            OnParseEntity += onEntity;
        }
        /// <summary>The JSON text of the model, written as ExecuteResult writes an object in Data, through the handlers.</summary>
        public string LoadModel()
        {
            // The built-in handlers stay subscribed after this call returns.
            this.OnParseProp += this.ParsePagers;
            this.OnParseProp += this.ParseObj;
            this.OnParseProp += this.ParseComman;
            // CreateObj writes the data's own members into this object, so the text is the data's
            // object itself, with no data key around it.
            var data = new JObject();
            // The Data property's info is passed as the property the object came from, so entity
            // handlers see it as the reply's data.
            CreateObj(data, this.Data, DATA, this.GetType().GetProperty(DATA));
            return data.ToString(Formatting.None);
        }
        /// <summary>The JSON object of one entity, written through this result's handlers.</summary>
        public JObject Represent(object entity)
        {
            // Subscribed only for this call and taken off in finally, so repeated calls do not
            // stack duplicate built-in handlers.
            this.OnParseProp += this.ParsePagers; this.OnParseProp += this.ParseObj; this.OnParseProp += this.ParseComman;
            // The returned object can later be set as data: WriteObj copies a JObject's properties
            // as they are.
            try { var data = new JObject(); CreateObj(data, entity, DATA, null); return data; }
            finally { this.OnParseProp -= this.ParsePagers; this.OnParseProp -= this.ParseObj; this.OnParseProp -= this.ParseComman; }
        }
        /// <summary>
        /// Every result starts with a serializer holding one converter, which writes dates in the
        /// default date format.
        /// </summary>
        public SysActionResult()
        {
            this.JsonSerializer = new JsonSerializer();
            // GetValue uses this converter for date values, so they are written as text in that
            // format rather than as JSON dates.
            this.JsonSerializer.Converters.Add(
                new IsoDateTimeConverter
                {
                    DateTimeFormat = DEFAULTDATEFORMAT
                });
        }
        #region Event Invoker
        /// <summary>
        /// The sender is always this result; handlers learn the list, the wrapper and the array
        /// from the args.
        /// </summary>
        protected void SetParseArray(ParseArrayEventArgs args)
        {
            if (this.onParseArray != null)
                this.onParseArray(this, args);
        }
        protected void SetParseEntity(ParseEntityEventArgs args)
        {
            if (this.onParseEntity != null)
                this.onParseEntity(this, args);
        }
        protected void SetParseProp(ParsePropEventArgs args)
        {
            if (this.onParseProp != null)
                this.onParseProp(this, args);
        }
        #endregion
        #region EventHandler
        /// <summary>
        /// Writes a value with no string conversion (a record or another complex object) as a
        /// nested object under its property name, through CreateObj.
        /// </summary>
        private void ParseObj(object sender, ParsePropEventArgs args)
        {
            // A handler earlier in the chain has already written or dropped this value.
            if (args.Handled) return;
            if (args.Val != null)
            {
                // Numbers, strings, flags, dates and enums have type converters that read strings,
                // so they stay unhandled and WriteObj writes them as plain values; a plain class's
                // default converter does not, so it is nested.
                bool needRaw = TypeDescriptor.GetConverter(args.Val).CanConvertFrom(typeof(string));
                if (!needRaw)
                {
                    JObject wrapper = new JObject();
                    ((JObject)args.JObject).Add(new JProperty(args.PropName, wrapper));
                    // Going through CreateObj keeps the self-reference guard for the nested
                    // object.
                    this.CreateObj(wrapper, args.Val, args.PropName, args.Property);
                    args.Handled = true;
                }
            }
        }
        /// <summary>
        /// Runs last of the built-in handlers and only acts on values that no handler before it has
        /// handled.
        /// </summary>
        private void ParseComman(object sender, ParsePropEventArgs args)
        {
            string propName = args.PropName;
            if (args.Handled) return;
            if (args.Val != null)
            {
                // A property named after the repository interface is marked handled, so nothing is
                // written for it.
                if (propName.Equals(REPOSITORY))
                {
                    args.Handled = true;
                    return;
                }
                // For this property name, a User value has its role, group and adding-user links
                // cleared before any later writing.
                if (propName.Equals(""))
                {
                    User dbModel = args.Val as User;
                    if (dbModel != null)
                    {
                        dbModel.Role = null;
                        dbModel.Roles = null;
                        dbModel.Group = null;
                        dbModel.AddBy = null;
                    }
                }
            }
        }
        /// <summary>
        /// The first built-in handler: it takes pre-built JSON, pager collections and other lists,
        /// and leaves single values to the handlers after it.
        /// </summary>
        private void ParsePagers(object sender, ParsePropEventArgs args)
        {
            if (args.Handled) return;
            // A property named after the repository interface is marked handled and left out of
            // the output.
            if (args.PropName.Equals(REPOSITORY))
            {
                args.Handled = true;
                return;
            }
            // JSON the code built (a JObject, a JArray) is written as itself, not walked as a list of its tokens.
            if (args.Val is JToken) { ((JObject)args.JObject).Add(new JProperty(args.PropName, args.Val)); args.Handled = true; return; }
            // A string is a list of characters, so it is kept out of the list path and written as
            // a value.
            IEnumerable src = args.Val as IEnumerable;
            if (src != null && !(args.Val is string))
            {
                // Every list is claimed here, whether it ends up written as a pager object or as
                // an array.
                args.Handled = true;
                Type type = src.GetType();
                Type @interface = type.GetInterface(IPAGERSINTERFACE);
                bool isPager = @interface != null;
                if (isPager)
                {
                    // A pager becomes an object holding its own properties rather than an array of
                    // its items.
                    JObject wrapper = new JObject();
                    ((JObject)args.JObject).Add(new JProperty(args.PropName, wrapper));
                    PropertyInfo[] props = type.GetProperties();
                    // The pager is announced to entity handlers as an entity, with no property
                    // info of its own.
                    this.SetParseEntity(
                        new ParseEntityEventArgs(
                            src,
                            wrapper,
                            args.PropName,
                            null));
                    // Each pager property is offered to the property handlers; its items property,
                    // being a list, comes back through this handler and is written as an array.
                    foreach (PropertyInfo prop in props)
                    {
                        // GetValue turns null into an empty string and runs the date converter, so
                        // a pager's numbers arrive as themselves and a missing value as an empty
                        // string.
                        object val = this.GetValue(prop, src);
                        this.SetParseProp(
                            new ParsePropEventArgs(
                                src,
                                wrapper,
                                val,
                                prop.Name,
                                prop));
                        // The items were written as an array by the handler call above; adding
                        // them again would repeat the property name and JObject.Add would throw.
                        if (prop.Name.Equals(SOURCE)) continue;
                        // Added whether or not a handler claimed it, so a handler that writes a
                        // non-Source pager property itself would cause a duplicate name.
                        wrapper.Add(new JProperty(prop.Name, val));
                    }
                }
                else
                    this.ParseEnumerable(src, (JObject)args.JObject, args.PropName, args.Property);
            }
        }
        #endregion
        #region Conver method
        /// <summary>
        /// Writes a list as an array under propName in wrapper, after giving the list handlers the
        /// chance to write it instead.
        /// </summary>
        private void ParseEnumerable(
            IEnumerable source,
            JObject wrapper,
            string propName,
            PropertyInfo propInfo)
        {
            JArray jarray = new JArray();
            // The args carry the list, the wrapper and the empty array, so a handler can fill the
            // array itself or write something else under the wrapper.
            ParseArrayEventArgs args = new ParseArrayEventArgs(propName, propInfo);
            JObject jObj;
            args.Source = source;
            args.Wrapper = wrapper;
            args.WrapperArr = jarray;
            this.SetParseArray(args);
            // A handled list adds nothing here, not even an empty array.
            if (args.Handled) return;

            foreach (object obj in source)
            {
                // Null items are dropped, so a list such as [1, null, "a", record] becomes [1,
                // "a", {...}].
                if (obj != null)
                {
                    Type type = obj.GetType();
                    // Only primitives and strings are stored as plain values; any other item
                    // becomes an object through CreateObj.
                    bool needRaw = type.IsPrimitive || type.Equals(typeof(string));
                    if (needRaw)
                    {
                        jarray.Add(new JValue(obj));
                    }
                    else
                    {
                        jObj = new JObject();
                        jarray.Add(jObj);
                        // Items take the list's own name and property info, so entity handlers see
                        // them as coming from that list property.
                        CreateObj(jObj, obj, propName, propInfo);
                    }
                }
            }
            // The array is added after it is filled; adding an array under a name that wrapper
            // already holds would throw.
            wrapper.Add(new JProperty(propName, jarray));
        }
        /// <summary>The objects being written, outermost first.</summary>
        private readonly List<object> writing = new List<object>();
        /// <summary>
        /// Writes data through WriteObj; an object that is already being written further out (a
        /// record that leads back to itself, as a customer through its contacts) is written empty.
        /// </summary>
        private void CreateObj(JObject wrapper, object data, string propName, PropertyInfo propInfo)
        {
            // Compared by reference, so two equal but separate records are both written; only an
            // object already open further out is skipped and leaves wrapper empty.
            if (writing.Any(o => ReferenceEquals(o, data))) return;
            // Pushed before writing, so anything reached from inside this object sees it as open.
            writing.Add(data);
            // Popped in finally, so a handler that throws does not leave the object marked as open
            // for a later write.
            try { WriteObj(wrapper, data, propName, propInfo); }
            finally { writing.RemoveAt(writing.Count - 1); }
        }
        /// <summary>
        /// Writes data's members into wrapper in one of four ways: JSON objects copied,
        /// string-keyed dictionaries, other dictionaries, and any other object by its public
        /// properties.
        /// </summary>
        private void WriteObj(
            JObject wrapper,
            object data,
            string propName,
            PropertyInfo propInfo)
        {
            // An object already represented (Represent) is written as its properties.
            if (data is JObject) { foreach (var p in ((JObject)data).Properties()) wrapper[p.Name] = p.Value; return; }
            // String-keyed dictionaries are tried first, so each key is taken as it is rather than
            // through ToString.
            IDictionary<string, object> dic = data as IDictionary<string, object>;
            object value;
            ParsePropEventArgs eventArg;
            if (dic != null)
            {
                // Entity handlers run before any key is written, so they can add members to
                // wrapper first.
                this.SetParseEntity(
                    new ParseEntityEventArgs(
                        data,
                        wrapper,
                        propName,
                        propInfo));
                foreach (string key in dic.Keys)
                {
                    // Each value goes through GetValue, so null becomes an empty string and dates
                    // become text before the handlers see them.
                    value = GetValue(dic[key]);
                    eventArg = new ParsePropEventArgs(
                        data,
                        wrapper,
                        value,
                        key,
                        null);
                    this.SetParseProp(eventArg);
                    // A handled value has been written or dropped by a handler; an unhandled one
                    // is written as a plain value, which needs a type JValue accepts.
                    if (eventArg.Handled) continue;
                    wrapper[key] = new JValue(eventArg.Val);
                }
                return;
            }
            // Other dictionaries are written with their keys' string forms as property names.
            IDictionary idic = data as IDictionary;
            if (idic != null)
            {
                this.SetParseEntity(
                    new ParseEntityEventArgs(
                        data,
                        wrapper,
                        propName,
                        propInfo));
                foreach (object key in idic.Keys)
                {
                    value = GetValue(idic[key]);
                    eventArg = new ParsePropEventArgs(
                        data,
                        wrapper,
                        value,
                        key.ToString(),
                        null);
                    this.SetParseProp(eventArg);
                    if (eventArg.Handled) continue;
                    // The untyped key goes to the JObject indexer, which needs it to be a string,
                    // so non-string keys reach this line only if a handler has handled them.
                    wrapper[key] = new JValue(eventArg.Val);
                }
                return;
            }
            // Any other object is written by its public properties in reflection order.
            Type type = data.GetType();
            PropertyInfo[] props = type.GetProperties();
            this.SetParseEntity(
                new ParseEntityEventArgs(
                    data,
                    wrapper,
                    propName,
                    propInfo));
            foreach (PropertyInfo prop in props)
            {
                // Indexed properties would need arguments that GetValue does not pass, so types
                // written this way need plain properties only.
                value = GetValue(prop, data);
                eventArg = new ParsePropEventArgs(
                    data,
                    wrapper,
                    value,
                    prop.Name,
                    prop);

                this.SetParseProp(eventArg);
                if (eventArg.Handled) continue;
                // Values of property types not marked serializable are skipped unless a handler
                // has written them.
                if (!prop.PropertyType.IsSerializable) continue;

                // Handlers may have changed args.Val, so the value written is the one from the
                // args, not the one read.
                wrapper[prop.Name] = new JValue(eventArg.Val);
            }
        }
        /// <summary>
        /// Reads a property for writing: null becomes an empty string, and a value whose declared
        /// type a serializer converter takes is turned into that converter's output text.
        /// </summary>
        private object GetValue(PropertyInfo prop, object instance)
        {
            object val = prop.GetValue(instance, null);
            Type type;
            if (val != null && this.JsonSerializer.Converters != null)
            {
                // The declared type is matched, so an object-typed property that holds a date is
                // not converted here.
                type = prop.PropertyType;
            }
            else
                return val ?? "";
            // The first converter that can convert the type wins; the rest are not tried.
            foreach (JsonConverter converter in this.JsonSerializer.Converters)
            {
                if (converter.CanConvert(type))
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    JsonTextWriter jsonWriter = new JsonTextWriter(new System.IO.StringWriter(stringBuilder));
                    try
                    {
                        // The converter writes a quoted JSON string, for example a date in the
                        // default format between quotes.
                        converter.WriteJson(jsonWriter, val, this.JsonSerializer);
                        // Every double quote is removed, so the value becomes bare text and is
                        // later written as an ordinary string.
                        return stringBuilder.ToString().Replace("\"", "");
                    }
                    finally
                    {
                        if (jsonWriter != null)
                        {
                            // Closing the writer also closes the string writer under it; the text
                            // was already taken from the builder.
                            jsonWriter.Close();
                        }
                    }
                }
            }
            // Reached with a value no converter takes; it is returned unchanged.
            return val ?? "";
        }

        /// <summary>
        /// The dictionary-value form of GetValue: same conversions, but it matches the value's
        /// runtime type, since dictionary values have no declared type.
        /// </summary>
        private object GetValue(object obj)
        {
            Type type;
            if (obj != null)
            {
                if (this.JsonSerializer.Converters != null)
                {
                    type = obj.GetType();
                }
                else return obj;
            }
            else
                return "";
            foreach (JsonConverter converter in this.JsonSerializer.Converters)
            {
                if (converter.CanConvert(type))
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    JsonTextWriter jsonWriter = new JsonTextWriter(new System.IO.StringWriter(stringBuilder));
                    try
                    {
                        converter.WriteJson(jsonWriter, obj, this.JsonSerializer);
                        // As in the property form, the quotes around the converted text are
                        // removed.
                        return stringBuilder.ToString().Replace("\"", "");
                    }
                    finally
                    {
                        if (jsonWriter != null)
                        {
                            jsonWriter.Close();
                        }
                    }
                }
            }
            // No converter took the type, so the value is written as it is.
            return obj ?? "";
        }
        #endregion

        #region Execute Result

        /// <summary>The JSON text of a list, written as ExecuteResult writes a list in Data, through this result's handlers (OutStorage.ToJson).</summary>
        public string ToJsonText(IEnumerable list)
        {
            // A scratch object is filled under the data key and only the array is returned, so the
            // text is a bare JSON array.
            var wrapper = new JObject();
            // Only the handlers already subscribed take part; this method adds none of the
            // built-in ones.
            ParseEnumerable(list, wrapper, DATA, null);
            // If a list handler set Handled and wrote nothing under the data key, the indexer
            // returns null and this line throws.
            return wrapper[DATA].ToString(Formatting.None);
        }
        /// <summary>
        /// Writes the envelope, then Data by its runtime type: scalars, text and JSON as
        /// themselves, plain lists as an array, null as an empty string, and dictionaries, pagers
        /// and other objects as a nested object.
        /// </summary>
        public override void ExecuteResult(ControllerContext context)
        {
            try
            {
                // A content type the response refuses is turned into the application's exception,
                // carrying the response status code as text.
                context.HttpContext.Response.ContentType = CONTENTTYPE;
            }
            catch (HttpException ex)
            {
                throw new MELVABEXException(
                    MELVABEXErrorCode.UndefinedMimeType,
                    context.HttpContext.Response.StatusCode.ToString(),
                    ex);
            }
            // The envelope always has these three members in this order, even when Code and
            // Message are null.
            var jObj = new JObject(
                new JProperty(RESULT, this.Result),
                new JProperty(CODE, this.Code),
                new JProperty(MESSAGE, this.Message)
                );
            // Count comes before the data key in the output because it is added first.
            if (this.Count.HasValue) jObj.Add(new JProperty("Count", this.Count));
            // Added after any handlers the caller subscribed, so the caller's handlers get each
            // value first and can set Handled.
            this.OnParseProp += this.ParsePagers;
            this.OnParseProp += this.ParseObj;
            this.OnParseProp += this.ParseComman;
            JObject data;
            bool handled = false;
            // Decimal is tested on its own because it is not a primitive type; without this a
            // decimal would be walked by its properties and written as an empty object.
            if (this.Data is string || this.Data is JToken || (this.Data != null && (this.Data.GetType().IsPrimitive || this.Data is decimal)))
            {
                // A text is written as itself, not as the list of its characters; a number or flag as itself, not as an empty object; JSON as itself.
                jObj.Add(new JProperty(DATA, this.Data));
                handled = true;
            }
            else if (this.Data != null)
            {
                // Dictionaries are lists too, so they are kept out of the array path and written
                // as objects with their keys.
                if (!(this.Data is IDictionary) && this.Data is IEnumerable)
                {
                    var enumerable = this.Data as IEnumerable;
                    // A pager also falls through to the object path below, where its public
                    // properties are written.
                    bool isPagers = enumerable.GetType().GetInterface(IPAGERSINTERFACE) != null;
                    if (!isPagers)
                    {
                        ParseEnumerable(
                            enumerable,
                            jObj,
                            DATA,
                            this.GetType().GetProperty(DATA));
                        // The array is added under the data key by ParseEnumerable itself, or
                        // nothing is added if a list handler took the list.
                        handled = true;
                    }
                }
            }
            else
            {
                // Null data is written as an empty string, not a JSON null.
                jObj.Add(new JProperty(DATA, string.Empty));
                handled = true;
            }
            if (!handled)
            {
                // The object is added to the envelope before it is filled, so the data key follows
                // the envelope members and Count.
                data = new JObject();
                jObj.Add(new JProperty(DATA, data));
                // Goes through CreateObj so the data object is itself marked as open and a record
                // leading back to it is written empty.
                CreateObj(
                    data,
                    this.Data,
                    DATA,
                    this.GetType().GetProperty(DATAPROP));
            }
            // Written with indentation, since ToString without arguments formats the JSON that
            // way.
            context.HttpContext.Response.Write(jObj.ToString());
        }
        #endregion
    }
}
