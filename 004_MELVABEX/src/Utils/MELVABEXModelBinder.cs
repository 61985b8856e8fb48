using System;
using System.Web.Mvc;
using System.Web.Routing;
using System.Text.RegularExpressions;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using MELVABEX.Models.Entity;
using Spring.Context;
using System.Runtime.CompilerServices;

namespace MELVABEX.Utils
{
    public class MELVABEXModelBinder : DefaultModelBinder
    {
        #region Fields

        private static readonly Regex LISTREG = new Regex(@"\[\s*(\d*)\s*\]", RegexOptions.Compiled);

        #endregion //Fields

        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void BindProperty(ControllerContext controllerContext, ModelBindingContext bindingContext, PropertyDescriptor propertyDescriptor)
        {
            if (propertyDescriptor.Name.Equals("BoolProperty") || propertyDescriptor.Name.Equals("UintProperty")) return;
            if (propertyDescriptor.Name.Equals("NewPsw")) return;
            base.BindProperty(controllerContext, bindingContext, propertyDescriptor);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override object BindModel(ControllerContext controllerContext, ModelBindingContext bindingContext)
        {
            // An entity posted by its members, one of them under the parameter's own name (a record's Model
            // for the parameter model), is bound by its members: that value is no record.
            if (bindingContext.FallbackToEmptyPrefix && typeof(Models.Entity.Basic<long>).IsAssignableFrom(bindingContext.ModelType)
                && bindingContext.ValueProvider.GetValue(bindingContext.ModelName) != null)
            {
                // With an empty name the members bind from top-level keys, such as "Id" rather
                // than "model.Id". Metadata and the property filter are carried over so the type
                // and any include or exclude list stay the same.
                bindingContext = new ModelBindingContext(bindingContext) { ModelMetadata = bindingContext.ModelMetadata, ModelName = "", PropertyFilter = bindingContext.PropertyFilter };
            }
            var stored = Stored(controllerContext, bindingContext);
            if (stored != null)
            {
                // Given a model, DefaultModelBinder updates that instance instead of creating one,
                // so fields that were not posted keep their stored values.
                bindingContext.ModelMetadata.Model = stored;
            }
            object o = base.BindModel(controllerContext, bindingContext);
            var entity = o as Models.Entity.Basic<long>;
            var entities = o as IEnumerable<Models.Entity.Basic<long>>;
            if ((entity != null || entities != null) && MELVABEXAppContext.Installed)
            {
                // A single entity is wrapped in a one-item array so both cases share one loop.
                SetEvents(entities ?? new[] { entity }, MELVABEXAppContext.App);
            }
            return o;
        }

        /// <summary>
        /// Where the request names a stored record of an entity type (its Id posted under the model's
        /// prefix, or the route's id), a copy of that record, so that the posted fields are applied to
        /// it and the fields not posted keep their stored values; an action that reads the record
        /// itself to compare gets it as stored. Null for a new record (no id, or 0).
        /// </summary>
        private static object Stored(ControllerContext controllerContext, ModelBindingContext bindingContext)
        {
            var type = bindingContext.ModelType;
            var basic = type;
            // Walks up to the closed Basic<> base to learn the key type; a class deriving from
            // Basic<long> gives long.
            while (basic != null && !(basic.IsGenericType && basic.GetGenericTypeDefinition() == typeof(Basic<>)))
            {
                basic = basic.BaseType;
            }
            if (basic == null || type.IsAbstract || !MELVABEXAppContext.Installed)
            {
                return null;
            }
            // When nothing is posted under the model's name, the Id is looked up at the top level
            // as "Id".
            var prefix = bindingContext.ValueProvider.ContainsPrefix(bindingContext.ModelName) ? bindingContext.ModelName : "";
            var posted = bindingContext.ValueProvider.GetValue(string.IsNullOrEmpty(prefix) ? "Id" : prefix + ".Id");
            if (posted == null || string.IsNullOrWhiteSpace(posted.AttemptedValue))
            {
                return null;
            }
            object id;
            try
            {
                // An Id that doesn't convert to the key type, such as "abc" for long, is treated
                // as a new record.
                id = posted.ConvertTo(basic.GetGenericArguments()[0]);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
            // The key type's default value, 0 for long, means a record not yet stored.
            if (id == null || id.Equals(Activator.CreateInstance(id.GetType())))
            {
                return null;
            }
            var session = Models.DataFacade.CurrentSession;
            var record = session.Get(type, id);
            if (record == null)
            {
                return null;
            }
            // Of the record's own class (a customer's record may be a channel agent's, ...).
            return CopyStored(record, Activator.CreateInstance(NHibernate.NHibernateUtil.GetClass(record)), session);
        }

        /// <summary>
        /// Copies a stored record's properties onto <paramref name="copy"/> (of its class or a class deriving from it)
        /// and takes the record out of the session: the copy stands for it in this request, so an update of the copy
        /// doesn't meet the loaded one.
        /// </summary>
        public static object CopyStored(object record, object copy, NHibernate.ISession session)
        {
            // Uses the properties of the record's own class, not its proxy, so the copy must be of
            // that class or derive from it.
            foreach (var property in NHibernate.NHibernateUtil.GetClass(record).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Indexers and properties that are only readable or only writable are skipped.
                if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
                {
                    var value = property.GetValue(record);
                    // A list of its own, so that posted items don't change the stored record's list.
                    if (value is IList && property.PropertyType.IsGenericType && !property.PropertyType.IsArray)
                    {
                        // For example, a stored IList<Item> becomes a new List<Item> holding the
                        // same items, so the items are shared but the list is not. Arrays are
                        // assigned as they are.
                        value = Activator.CreateInstance(typeof(List<>).MakeGenericType(property.PropertyType.GetGenericArguments()[0]), value);
                    }
                    property.SetValue(copy, value);
                }
            }
            // Evicted only after the loop, because every property is read while the record is
            // still in the session.
            session.Evict(record);
            return copy;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override object GetPropertyValue(ControllerContext controllerContext, ModelBindingContext bindingContext, PropertyDescriptor propertyDescriptor, IModelBinder propertyBinder)
        {
            return base.GetPropertyValue(controllerContext, bindingContext, propertyDescriptor, propertyBinder);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void SetProperty(ControllerContext controllerContext, ModelBindingContext bindingContext, PropertyDescriptor propertyDescriptor, object value)
        {
            if (propertyDescriptor.Name.Equals("UintProperty")) return;
            if (propertyDescriptor.Name.Equals("BoolProperty"))
            {
                if (value == null) return;
                if (string.IsNullOrEmpty(value.ToString())) return;
            }
            base.SetProperty(controllerContext, bindingContext, propertyDescriptor, value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetEvents(IEnumerable<Models.Entity.Basic<long>> source, IApplicationContext app)
        {
            // Handlers are attached only when events are enabled in configuration and the
            // container holds an IDomainEvents under "domainEvents". Otherwise entities bind
            // without them.
            if (Utility.Common.MELVABEXConfigurationManager.GetEvents())
            {
                string s = "domainEvents";
                IDomainEvents eves = null;
                if (app.ContainsObject(s))
                {
                    eves = app.GetObject(s) as IDomainEvents;
                    if (eves != null)
                    {
                        foreach (var item in source)
                        {
                            // Each call adds handlers, so binding the same instance twice would
                            // run each handler twice.
                            item.SaveBefore += eves.SaveBefore;
                            item.SaveAfter += eves.SaveAfter;
                            item.UpdateBefore += eves.UpdateBefore;
                            item.UpdateAfter += eves.UpdateAfter;
                            item.MoveToRecycleBinBefore += eves.MoveToRecycleBinBefore;
                            item.MoveToRecycleBinAfter += eves.MoveToRecycleBinAfter;
                            item.DelBefore += eves.DelBefore;
                            item.DelAfter += eves.DelAfter;
                        }
                    }
                }
            }
        }

        #endregion //Methods

    }
}
namespace MELVABEX.Utils
{
    /// <summary>
    /// 自己实现一个IObjectPostProcessor用来解密数据库连接参数
    /// </summary>
    public class MELVABEXObjectFactoryPostProcessor : Spring.Objects.Factory.Config.IObjectPostProcessor
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public object PostProcessAfterInitialization(object instance, string objectName)
        {
            return instance;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object PostProcessBeforeInitialization(object instance, string name)
        {
            // This runs before the factory object initializes, so it starts out with the decrypted
            // connection string.
            if (name.Equals("DbProviderFactory"))
            {
                var dbfactory = instance as Spring.Data.Common.DbProviderFactoryObject;
                if (dbfactory != null)
                {
                    var str = dbfactory.ConnectionString;
                    str = (string)MELVABEX.Utility.Cryptography.DESCrypto.DESDecrypt(str, "promise", "promise");
                    dbfactory.ConnectionString = str;
                }
            }
            return instance;
        }
    }
}
namespace MELVABEX.Utils
{
    /// <summary>
    /// Binds a dynamic (object) parameter: the request's JSON body as a JSON object, else its form
    /// and query fields as one.
    /// </summary>
    public class MELVABEXDynamicBinder : IModelBinder
    {
        public object BindModel(ControllerContext controllerContext, ModelBindingContext bindingContext)
        {
            return Posted(controllerContext.HttpContext.Request);
        }

        /// <summary>The request's JSON body, else its form and query fields as a JSON object.</summary>
        public static Newtonsoft.Json.Linq.JToken Posted(System.Web.HttpRequestBase request)
        {
            // Rewound first, since something earlier in the request may already have read the
            // stream to its end.
            request.InputStream.Position = 0;
            var body = new System.IO.StreamReader(request.InputStream).ReadToEnd().Trim();
            // Rewound again so that whatever reads the body after this gets all of it.
            request.InputStream.Position = 0;
            // Only a body that opens as a JSON object or array is parsed. A form-encoded or empty
            // body falls through to the fields instead.
            if (body.StartsWith("{") || body.StartsWith("["))
            {
                return Newtonsoft.Json.Linq.JToken.Parse(body);
            }
            var fields = new Newtonsoft.Json.Linq.JObject();
            // The form is read after the query string, so a key present in both takes the form's
            // value. Repeated values under one key arrive comma-joined.
            foreach (var values in new[] { request.QueryString, request.Form })
            {
                foreach (string key in values.AllKeys)
                {
                    // A query part without a name, such as "?x", is listed under a null key; a
                    // JSON property needs a name, so it is skipped.
                    if (key != null) fields[key] = values[key];
                }
            }
            return fields;
        }
    }
}
