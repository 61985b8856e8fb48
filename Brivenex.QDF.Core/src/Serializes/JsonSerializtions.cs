/*
 * Converts objects to and from JSON with JavaScriptSerializer, using a protocol that picks which
 * properties take part. JsonSerializtions keeps one serializer, and for each call it registers a
 * new JsonConverter bound to T and to the caller's protocol or one built from T's public
 * properties; Serialize skips this when T is object. The converter turns an object into a
 * name-to-value dictionary, recursing into nested objects and enumerables with their own protocols
 * and raising SerializeBefore for each object. On the way back it rebuilds instances from
 * dictionaries and fills collection properties through a generic method called by reflection.
 * MaxLength and SerializeBefore are only applied when a converter is registered, so set them
 * before calling Serialize or Deserialize.
 */
using Brivenex.QDF.Core.DynamicExecutors;
using Brivenex.QDF.Core.IProtocols;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Web.Script.Serialization;
using Brivenex.QDF.Core.TypeExtensions;

namespace Brivenex.QDF.Core.Serializes
{
    public class JsonSerializtions : ISerializtions
    {
        /// <summary>
        /// The same serializer is used by every call on this instance, so converters registered by
        /// earlier calls stay attached to it.
        /// </summary>
        private JavaScriptSerializer serializer;

        public JsonSerializtions()
        {
            this.serializer = new JavaScriptSerializer();
        }

        /// <summary>
        /// Copied to the serializer's MaxJsonLength only while a converter is being registered, and
        /// only when positive.
        /// </summary>
        public int MaxLength
        {
            get;
            set;
        }

        public event EventHandler<ObjectSerializeBeforeEventArgs> SerializeBefore;

        /// <summary>
        /// The JSON text is appended to result rather than returned.
        /// </summary>
        public void Serialize<T>(object obj, StringBuilder result, IProtocol<T> protocol = null)
        {
            Type type = typeof(T);
            // Passing object as T registers no converter, so JavaScriptSerializer serializes the
            // value with its default rules.
            if (!type.Equals(typeof(object)))
            {
                this.RegisterConverters(protocol != null ? protocol.IProtocol : new ProtocolImpl(type.GetProperties()), type);
            }
            this.serializer.Serialize(obj, result);
        }

        /// <summary>
        /// Unlike Serialize, this always registers a converter, even when T is object. The result
        /// is typed object and must be cast by the caller.
        /// </summary>
        public object Deserialize<T>(string input, IProtocol<T> protocol = null)
        {
            Type type = typeof(T);
            this.RegisterConverters(protocol != null ? protocol.IProtocol : new ProtocolImpl(type.GetProperties()), type);
            return this.serializer.Deserialize<T>(input);
        }

        /// <summary>
        /// Does nothing when protocol is null, so no converter is registered and the serializer
        /// keeps its existing settings.
        /// </summary>
        private void RegisterConverters(IProtocol protocol, Type regType)
        {
            if (protocol != null)
            {
                JsonConverter jsonConverter = new JsonConverter(protocol);
                jsonConverter.RegisterSupportedTypes(regType);
                // Each call adds one more converter to the same serializer, so repeated calls
                // accumulate converters.
                this.serializer.RegisterConverters(new JavaScriptConverter[] { jsonConverter });
                if (this.SerializeBefore != null)
                {
                    // Attaches the handlers subscribed at this moment. Handlers added to this
                    // class's event later do not reach converters that are already registered.
                    jsonConverter.SerializeBefore += this.SerializeBefore;
                }
                if (this.MaxLength > 0)
                {
                    // Zero or a negative value keeps the serializer's existing limit.
                    this.serializer.MaxJsonLength = this.MaxLength;
                }
            }
        }
    }

    /// <summary>
    /// Each instance is tied to one protocol and to the types registered on it.
    /// JavaScriptSerializer calls it to turn those types into dictionaries and to build them back
    /// from dictionaries.
    /// </summary>
    public sealed class JsonConverter : JavaScriptConverter
    {
        private IProtocol _curProtocol;

        /// <summary>
        /// Guards only the additions made in RegisterSupportedTypes; SupportedTypes hands out the
        /// set without taking the lock.
        /// </summary>
        private object _lock = new object();

        /// <summary>
        /// Held by this converter instance only, so each converter supports just the types
        /// registered on it.
        /// </summary>
        private HashSet<Type> _supplorterTypes = new HashSet<Type>();

        /// <summary>
        /// Returns the live set, so types registered after the serializer has read it are also
        /// reported.
        /// </summary>
        public override IEnumerable<Type> SupportedTypes
        {
            get
            {
                return _supplorterTypes;
            }
        }

        public event EventHandler<ObjectSerializeBeforeEventArgs> SerializeBefore;

        public JsonConverter(IProtocol protocol)
        {
            this._curProtocol = protocol;
        }

        public void RegisterSupportedTypes(Type type)
        {
            lock (this._lock)
            {
                this._supplorterTypes.Add(type);
            }
        }

        /// <summary>
        /// Starts with the converter's own protocol. Deeper levels switch to each property's
        /// protocol.
        /// </summary>
        public override object Deserialize(IDictionary<string, object> dictionary, Type type, JavaScriptSerializer serializer)
        {
            return this.DeSerializerMember(dictionary, type, serializer, this._curProtocol);
        }

        /// <summary>
        /// The helper supplies the instance being filled, and the delegate decides how each
        /// property value is stored on it.
        /// </summary>
        private object DeSerializerMember(IDictionary<string, object> dictionary, Type type, JavaScriptSerializer serializer, IProtocol protocol)
        {
            object instance = SerializtionUtils.JsonDeSerializeHelper(dictionary, type, protocol, delegate(object entity, PropertyEntity propertyEntity, object value)
            {
                // Values of serializable properties are assigned as they arrive, with no further
                // conversion here.
                if (propertyEntity.IsSerializable)
                {
                    entity.SetPropertyVal(propertyEntity.PropertyInfo, value);
                }
                else
                {
                    Dictionary<string, object> entityDic = value as Dictionary<string, object>;
                    Type propertyEntityType = propertyEntity.PropertyInfo.PropertyType;
                    if (entityDic != null)
                    {
                        // A nested dictionary becomes a new instance, built recursively, only for
                        // class-typed properties. For a struct or interface property, the
                        // dictionary itself is assigned.
                        if (propertyEntityType.IsClass)
                        {
                            object subInstance = this.DeSerializerMember(entityDic, propertyEntityType, serializer, propertyEntity.Protocol);
                            entity.SetPropertyVal(propertyEntity.PropertyInfo, subInstance);
                        }
                        else
                        {
                            entity.SetPropertyVal(propertyEntity.PropertyInfo, entityDic);
                        }
                    }
                    else
                    {
                        // Anything that is not a nested object is treated as a list of item
                        // dictionaries and passed to DeSerializerIEnumrable, with the generic type
                        // argument set to the property's element type.
                        new DynamicMethodExecutor(this, base.GetType().GetMethod("DeSerializerIEnumrable", BindingFlags.Instance | BindingFlags.NonPublic).MakeGenericMethod(new Type[] { propertyEntity.PropertyInfo.PropertyType.FindElementType() })).Execute(new object[] { entity, value as IList, propertyEntity, serializer });
                    }
                }
            });
            // The helper's result is passed back through the serializer's own type conversion
            // before returning.
            return serializer.ConvertToType(instance, instance.GetType());
        }

        /// <summary>
        /// T is the element type of the property's collection. If the property holds neither an
        /// IList nor an ISet, for example when it is null, each item is still deserialized and then
        /// dropped.
        /// </summary>
        private void DeSerializerIEnumrable<T>(object entity, IList valList, PropertyEntity propertyEntity, JavaScriptSerializer serializer)
        {
            object propertyVal = entity.GetPropertyVal(propertyEntity.PropertyInfo);
            Type propertyType = propertyEntity.PropertyInfo.PropertyType;
            Type elementType = propertyType.FindElementType();
            // Arrays are skipped; items are only added to an existing IList or ISet instance held
            // by the property.
            if (!propertyType.IsArray)
            {
                IList list = propertyVal as IList;
                ISet<T> iset = propertyVal as ISet<T>;
                foreach (object val in valList)
                {
                    // Each list item must be a dictionary; any other item makes this cast throw.
                    T instance = (T)this.DeSerializerMember((IDictionary<string, object>)val, elementType, serializer, propertyEntity.Protocol);
                    if (list != null)
                    {
                        list.Add(instance);
                    }
                    else if (iset != null)
                    {
                        iset.Add(instance);
                    }
                }
            }
        }

        /// <summary>
        /// Fills dictionary with one key per property, keyed by the property's Name.
        /// </summary>
        private void SerializerMember(object obj, IDictionary<string, object> dictionary, IProtocol protocol)
        {
            SerializtionUtils.SerializeHelper(obj, protocol, delegate(PropertyEntity propertyEntity, object val)
            {
                // A property with its own protocol, or one not marked serializable, is expanded
                // into a nested dictionary or list. When it has no protocol, one is built from its
                // declared type.
                if (propertyEntity.Protocol != null || !propertyEntity.IsSerializable)
                {
                    IProtocol subProtocol = propertyEntity.Protocol;
                    if (subProtocol == null)
                    {
                        subProtocol = new ProtocolImpl(propertyEntity.PropertyInfo.PropertyType);
                    }
                    // A null value is stored as a null entry without building any sub-dictionary.
                    if (val != null)
                    {
                        if (val.GetType().IsExtensionInsterface(typeof(IEnumerable)))
                        {
                            // Stored as a list of dictionaries, one per item, all built with the
                            // same sub-protocol.
                            dictionary[propertyEntity.Name] = this.SerializeIEnumrator(val, subProtocol);
                        }
                        else
                        {
                            Dictionary<string, object> subDictionary = new Dictionary<string, object>(10);
                            this.SerializerMember(val, subDictionary, subProtocol);
                            dictionary[propertyEntity.Name] = subDictionary;
                        }
                    }
                    else
                    {
                        dictionary[propertyEntity.Name] = val;
                    }
                }
                else
                {
                    // A serializable property with no protocol of its own is stored unchanged,
                    // leaving its JSON form to JavaScriptSerializer.
                    dictionary[propertyEntity.Name] = val;
                }
            }, delegate(object entity)
            {
                // Raised once for each object serialized, which lets handlers change the
                // dictionary before it is returned.
                if (this.SerializeBefore != null)
                {
                    this.SerializeBefore(this, new ObjectSerializeBeforeEventArgs
                    {
                        Dictionary = dictionary,
                        Obj = entity
                    });
                }
            });
        }

        /// <summary>
        /// Items keep their enumeration order. A null source returns null, and an empty source
        /// gives an empty list.
        /// </summary>
        private ICollection SerializeIEnumrator(object proxyObject, IProtocol protocol)
        {
            if (proxyObject == null)
            {
                return null;
            }
            List<object> sources = new List<object>();
            IEnumerable enumeable = (IEnumerable)proxyObject;
            foreach (var t in enumeable)
            {
                IDictionary<string, object> subDictionary = new Dictionary<string, object>(10);
                SerializerMember(t, subDictionary, protocol);
                sources.Add(subDictionary);
            }
            return sources;
        }

        /// <summary>
        /// Called by JavaScriptSerializer for each object of a registered type; the dictionary it
        /// returns is written out as a JSON object.
        /// </summary>
        public override IDictionary<string, object> Serialize(object obj, JavaScriptSerializer serializer)
        {
            // Each item in an enumerable is serialized as an object dictionary, so a collection of
            // primitives yields empty dictionaries.
            IDictionary<string, object> dictionary = new Dictionary<string, object>(50);
            this.SerializerMember(obj, dictionary, this._curProtocol);
            return dictionary;
        }
    }

    /// <summary>
    /// Dictionary is the same instance the converter is filling, so entries that handlers add or
    /// remove show up in the output.
    /// </summary>
    public class ObjectSerializeBeforeEventArgs : EventArgs
    {
        public IDictionary<string, object> Dictionary
        {
            get;
            set;
        }

        public object Obj
        {
            get;
            set;
        }
    }
}
