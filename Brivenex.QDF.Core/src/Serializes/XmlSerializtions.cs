/*
 * Converts objects to and from XML text, using an IProtocol's property entities to choose what is
 * written and read. Serialize names the root after the runtime type without its generic arity
 * suffix. It then sends each property down a handler chain: custom handlers, dictionaries, nested
 * objects and collections, then a fallback that always accepts. Deserialize builds a T and checks
 * the root name the same way. EntityDeSerialize then walks the protocol again, converting leaf
 * text, recursing into nested objects and filling existing dictionary and collection properties
 * through generic helpers found by reflection.
 */
using Brivenex.QDF.Core.Conversion;
using Brivenex.QDF.Core.DynamicExecutors;
using Brivenex.QDF.Core.IProtocols;
using Brivenex.QDF.Core.TypeExtensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Brivenex.QDF.Core.Serializes
{
    /// <summary>
    /// xml类型的序列化类
    /// </summary>
    public class XmlSerializtions : ISerializtions
    {
        /// <summary>
        /// Names of the private generic helpers, which EntityDeSerialize looks up by reflection;
        /// renaming either method makes GetMethod return null and the MakeGenericMethod call fail.
        /// </summary>
        private const String ILISTANDISETANDQUEUEANDSTACKDESERIALIZER = "IListAndISetAndQueueAndStackDeSerializer";

        private const String IDICTIONARYGENERICDESERIALIZER = "IDictionaryGenericDeSerializer";

        /// <summary>
        /// Element names written by DicSerializer and KeyOrValueSerializer and read back by
        /// EntityDeSerialize for each dictionary entry.
        /// </summary>
        private const String ENTRY = "entry";

        private const string KEY = "key";

        private const string VALUE = "value";

        /// <summary>
        /// Name of the indexer property, whose getter DicSerializer calls to read each value by
        /// key.
        /// </summary>
        private const string ITEM = "Item";

        #region Private,Static,Const Fields

        /// <summary>
        /// Matches generic dictionary type names such as Dictionary`2; the pattern is unanchored
        /// and case-insensitive, so IDictionary`2 and SortedDictionary`2 match too, while the
        /// non-generic Hashtable does not.
        /// </summary>
        private static readonly Regex _dichashtableReg = new Regex("dictionary`\\d+", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Strips the generic arity suffix from type names, e.g. List`1 becomes List.
        /// </summary>
        private static readonly Regex _genericArgumentReg = new Regex("`\\d+", RegexOptions.Compiled);

        /// <summary>
        /// Handlers tried in order for each property; the first one returning true has written the
        /// property and ends the search.
        /// </summary>
        private IList<Func<XElement, PropertyEntity, object, Boolean>> _serializers = new List<Func<XElement, PropertyEntity, object, Boolean>>(5);

        #endregion

        #region Constructor

        public XmlSerializtions()
            : this(null)
        {
        }

        /// <summary>
        /// Caller-supplied handlers go in first so they can claim a property before the built-in
        /// ones. EntitySerializer is added last and always returns true, so every property is
        /// written by some handler. Here the method group binds to the overload matching the Func
        /// signature.
        /// </summary>
        public XmlSerializtions(IEnumerable<Func<XElement, PropertyEntity, object, Boolean>> serializers)
        {
            if (serializers != null)
            {
                foreach (var serializter in serializers)
                {
                    _serializers.Add(serializter);
                }
            }
            _serializers.Add(DicSerializer);
            _serializers.Add(IEnumSerializer);
            _serializers.Add(EntitySerializer);
        }

        /// <summary>
        /// Runs the handler chain for each property entity and value that
        /// SerializtionUtils.SerializeHelper passes to the callback, appending output under
        /// entityRoot.
        /// </summary>
        private void EntitySerializer(object entity, IProtocol protocol,XElement entityRoot)
        {
            SerializtionUtils.SerializeHelper(entity, protocol, (propertyEntity, value) =>
            {
                foreach (var serializer in _serializers)
                {
                    if (serializer(entityRoot, propertyEntity, value))
                    {
                        break;
                    }
                }
            }, null);
        }

        #endregion

        #region Serializer Method

        private Boolean EntitySerializer(XElement entityRoot, PropertyEntity propertyEntity, object value)
        {
            // Fallback: writes the value as the element's content, so a null value yields an empty
            // element.
            entityRoot.Add(new XElement(propertyEntity.Name, value));
            return true;
        }

        private Boolean IEnumSerializer(XElement entityRoot, PropertyEntity propertyEntity, object value)
        {
            // Only takes non-null values of properties whose IsSerializable is false; the rest
            // fall through to the fallback.
            if (!propertyEntity.IsSerializable && value!=null)
            {
                Type type = value.GetType();
                if (type.IsExtensionInsterface(typeof(IEnumerable)))
                {

                    IEnumerable enumrable = value as IEnumerable;
                    XElement enumrableElement = new XElement(propertyEntity.Name);
                    foreach (var m in enumrable)
                    {
                        // Each item becomes a child named by its runtime type name and is written
                        // with the property's Protocol. Reading looks children up by the declared
                        // element type's name, so the two names must match for an item to be read
                        // back.
                        XElement mEntity = new XElement(m.GetType().Name);
                        EntitySerializer(m, propertyEntity.Protocol, mEntity);
                        enumrableElement.Add(mEntity);
                    }
                    entityRoot.Add(enumrableElement);
                }
                else
                {
                    XElement subEntityRoot = new XElement(propertyEntity.Name);
                    EntitySerializer(value, propertyEntity.Protocol, subEntityRoot);
                    entityRoot.Add(subEntityRoot);
                }
                return true;
            }
            return false;
        }

         private Boolean DicSerializer(XElement entityRoot, PropertyEntity propertyEntity, object value)
        {
            // Runs before IEnumSerializer, so dictionaries, which are also IEnumerable, get the
            // entry format: a Name element holding one entry element per key, each with key and
            // value children. Keys and the Item getter are reached by reflection because the
            // generic arguments are not known here.
            if (_dichashtableReg.IsMatch(propertyEntity.PropertyInfo.PropertyType.Name) && value!=null )
            {
                ICollection keys = (ICollection)value.GetPropertyVal(propertyEntity.PropertyInfo.PropertyType.GetProperty("Keys"));
                var itemMethod = propertyEntity.PropertyInfo.PropertyType.GetProperty(ITEM);
                var valFunc = new DynamicMethodExecutor(value,itemMethod.GetGetMethod());
                var childElement = new XElement(propertyEntity.Name);
                foreach (var key in keys)
                {
                    XElement entry = new XElement(ENTRY);
                    object val = valFunc.Execute(key);
                    entry.Add(KeyOrValueSerializer(key, KEY));
                    entry.Add(KeyOrValueSerializer(val, VALUE));
                    childElement.Add(entry);
                }
                entityRoot.Add(childElement);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Null gives an empty element. A value whose type is serializable is written as its
        /// ToString text. Otherwise it is wrapped in an element named after its type and its public
        /// properties are written, which EntryDeSerializer reads back through the first child
        /// element.
        /// </summary>
        private XElement KeyOrValueSerializer(Object value,String name) 
        {
            var element = new XElement(name);
            if (value!=null)
            {
                if (value.GetType().IsSerializable)
                {
                    element.Value = value.ToString();
                }
                else
                {
                    Type type = value.GetType();
                    var protocol = new ProtocolImpl(type.GetProperties());
                    var entRoot = new XElement(type.Name);
                    EntitySerializer(value, protocol, entRoot);
                    element.Add(entRoot);
                }
            }
            return element;
        }
        #endregion

        /// <summary>
        /// Walks the protocol's property entities and reads each one from the child of root named
        /// by the entity's Name. Properties with no element are left unchanged, and a null protocol
        /// does nothing.
        /// </summary>
        private void EntityDeSerialize(Object entity,IProtocol protocol, XElement root)
        {
            if (protocol != null)
            {
                ISet<PropertyEntity> propertyEntitys = protocol.PropertyEntities;
                foreach (PropertyEntity pEntity in propertyEntitys)
                {
                    Type pType = pEntity.PropertyInfo.PropertyType;
                    String pName = pEntity.Name;
                    XElement elementNode = root.Element(pName);
                    if (elementNode != null)
                    {
                        if (pEntity.IsSerializable)
                        {
                            //可序列化类型
                            Object pValue = pEntity.Conveter.ConvertTo(pType, elementNode.Value);
                            //如果节点下还包含子节点,而类型却是基本类型,
                            //比如string类型,在做节点转换的时候会抛异常，
                            //为了解决这一问题,只能使用反射调用类的外部行为方式(Invoker)
                            if (elementNode.HasElements)
                            {
                                EntityDeSerializInvoker(pEntity, pType, elementNode);
                            }
                            // If SetPropertyVal throws InvalidCastException, the property is set
                            // to null instead of the error propagating.
                            try
                            {
                                entity.SetPropertyVal(pEntity.PropertyInfo, pValue);
                            }
                            catch (InvalidCastException)
                            {
                                entity.SetPropertyVal(pEntity.PropertyInfo, null);
                            }
                        }
                        else
                        {
                            XElement subRoot = root.Element(pEntity.Name);
                            if (subRoot != null)
                            {
                                // A class that is no collection is built, filled and assigned here;
                                // collections (class or interface) go on to the dictionary and
                                // collection checks below.
                                if (pType.IsClass && !pType.IsExtensionInsterface(typeof(IEnumerable)))
                                {
                                    // The property type needs a public parameterless constructor;
                                    // the new object is filled recursively with the property's own
                                    // Protocol before being assigned.
                                    Object subValue = Activator.CreateInstance(pType);
                                    EntityDeSerialize(subValue, pEntity.Protocol, subRoot);
                                    entity.SetPropertyVal(pEntity.PropertyInfo, subValue);
                                }
                                else
                                {
                                    // Dictionaries are filled in place. The property must already
                                    // hold an instance, since the helper returns without effect
                                    // when the current value is not an IDictionary of the type's
                                    // generic arguments. Entry elements with no children are
                                    // skipped.
                                    if (_dichashtableReg.IsMatch(pType.Name))
                                    {
                                        Type[] genericTypeArguments = pType.GetGenericArguments();
                                        Object val = entity.GetPropertyVal(pEntity.PropertyInfo);
                                        MethodInfo iListAndIEnumrableDeMethod = GetType().GetMethod(IDICTIONARYGENERICDESERIALIZER, BindingFlags.Instance | BindingFlags.NonPublic).MakeGenericMethod(genericTypeArguments);
                                        DynamicMethodExecutor iListAndIEnumrableDeMethodInvoker = new DynamicMethodExecutor(this,iListAndIEnumrableDeMethod);
                                        IEnumerable<XElement> kvEntryNodes = subRoot.Elements(ENTRY);
                                        foreach (XElement kvEntryNode in kvEntryNodes)
                                        {
                                            if (kvEntryNode.HasElements)
                                            {
                                                var keyNode = kvEntryNode.Element(KEY);
                                                var valNode = kvEntryNode.Element(VALUE);
                                                iListAndIEnumrableDeMethodInvoker.Execute(val, keyNode, valNode);
                                            }
                                        }
                                    }
                                    else if (pType.IsExtensionInsterface(typeof(IEnumerable)))
                                    {
                                        // Collections are likewise filled in place, with one
                                        // helper call per child element named after the element
                                        // type from FindElementType; with no such children the
                                        // property is skipped.
                                        Type elementType = pType.FindElementType();
                                        IEnumerable<XElement> valNodes = subRoot.Elements(elementType.Name);
                                        if (valNodes.Count() == 0)
                                        {
                                            continue;
                                        }
                                        object val = entity.GetPropertyVal(pEntity.PropertyInfo);
                                        MethodInfo iListAndIEnumrableDeMethod = GetType().GetMethod(ILISTANDISETANDQUEUEANDSTACKDESERIALIZER, BindingFlags.Instance | BindingFlags.NonPublic).MakeGenericMethod(new Type[] { elementType });
                                        DynamicMethodExecutor iListAndIEnumrableDeMethodInvoker = new DynamicMethodExecutor(this, iListAndIEnumrableDeMethod);

                                        foreach (var valNode in valNodes)
                                        {
                                            iListAndIEnumrableDeMethodInvoker.Execute(val, pEntity.Protocol, valNode);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds an instance of the property type with its parameterless constructor and fills it
        /// from the node's children using the property's Protocol.
        /// </summary>
        private void EntityDeSerializInvoker(PropertyEntity pEntity,Type pInfoType,XElement subEntityNode) 
        {
            Object pValue = Activator.CreateInstance(pInfoType);
            EntityDeSerialize(pValue, pEntity.Protocol, subEntityNode);
        }

        private IProtocol CreateInstanceAndProtocol(Type instanceType,out Object instance)
        {
            instance = Activator.CreateInstance(instanceType);
            return new ProtocolImpl(instanceType.GetProperties());
        }

        /// <summary>
        /// Keys that come out null are dropped; because the indexer is used for assignment, a
        /// repeated key keeps the last value read.
        /// </summary>
        private void IDictionaryGenericDeSerializer<TKey, TValue>(Object propertyVal,XElement keyNode,XElement valNode)
        {
            IDictionary<TKey, TValue> propertyDicVal = propertyVal as IDictionary<TKey, TValue>;
            if(propertyDicVal == null)
            {
                return;
            }
            //反序列化KV
            Type keyType = typeof(TKey);
            Type valType = typeof(TValue);
            TKey key = (TKey)EntryDeSerializer(keyNode, keyType);
            TValue val = (TValue)EntryDeSerializer(valNode, valType);
            if(key==null)
            {
                return;
            }
            propertyDicVal[key] = val;
        }

        private object EntryDeSerializer(XElement node,Type type)
        {
            // A leaf node's text is converted directly by ConversionHelper.ChangeType. A node with
            // children holds the type-named wrapper written by KeyOrValueSerializer, so its first
            // child is read as an object of the type.
            if (!node.HasElements)
            {
                return ConversionHelper.ChangeType(node.Value, type);
            }
            Object val;
            var kProtocol = CreateInstanceAndProtocol(type, out val);
            EntityDeSerialize(val, kProtocol, node.Elements().First());
            return val;
        }

        /// <summary>
        /// Adds one new T, filled from entityNode, to each of IList, ISet, Queue or Stack that the
        /// property value is. When it is none of them, nothing is created. T must be creatable by
        /// Activator.CreateInstance without arguments.
        /// </summary>
        private void IListAndISetAndQueueAndStackDeSerializer<T>(Object propertyVal,IProtocol protocol,XElement entityNode)
        {
            IList<T> ilist = propertyVal as IList<T>;
            ISet<T> iset = propertyVal as ISet<T>;
            Stack<T> stack = propertyVal as Stack<T>;
            Queue<T> queue = propertyVal as Queue<T>;
            Object instanceVal=null;
            Boolean ilistIsNull = ilist == null, isetIsNull = iset == null, queueIsNull = queue == null, stackIsNull = stack == null;
            if (!ilistIsNull || !isetIsNull || !queueIsNull || !stackIsNull)
            {
                instanceVal = Activator.CreateInstance(typeof(T));
                EntityDeSerialize(instanceVal, protocol, entityNode);
            }
            if (!ilistIsNull)
            {
                ilist.Add((T)instanceVal);
            }
            if (!isetIsNull)
            {
                iset.Add((T)instanceVal);
            }
            if (!queueIsNull)
            {
                queue.Enqueue((T)instanceVal);
            }
            if (!stackIsNull)
            {
                stack.Push((T)instanceVal);
            }
        }

        #region ISerializtions 成员

        /// <summary>
        /// Throws on a null obj. Without a protocol, one is built from the public properties of
        /// typeof(T) rather than of obj's runtime type.
        /// </summary>
        public void Serialize<T>(Object obj, StringBuilder result, IProtocol<T> protocol = null)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            // E.g. an obj of type List`1 gives a root element named List.
            var root = new XElement(_genericArgumentReg.Replace(obj.GetType().Name, ""));
             
            EntitySerializer(obj, protocol != null ? protocol.IProtocol : new ProtocolImpl(typeof(T).GetProperties()),root);
            result.Append(root.ToString());
        }

       
        public object Deserialize<T>(string input, IProtocol<T> protocol = null)
        {
            Type type = typeof(T);
            // T needs a public parameterless constructor, because the executor is built with no
            // arguments and so looks up one taking no parameters.
            T instance = (T)new DynamicCreateExcutor(type).Execute();
            // Null or empty input returns the newly built instance unfilled. So does XML whose
            // root name differs from T's runtime name without the arity suffix.
            if (!String.IsNullOrEmpty(input))
            {
                var root = XElement.Parse(input);
                if (root.Name.LocalName.Equals(_genericArgumentReg.Replace(instance.GetType().Name, "")))
                {
                    EntityDeSerialize(instance, protocol != null ? protocol.IProtocol : new ProtocolImpl(type.GetProperties()), root);
                }
            }
            return instance;
        }

        #endregion
    }
}
