/*
 * Holds the per-type rules that decide which public properties take part in binding or
 * transforming, and under what names. Configuration calls record names in an ignore set and a
 * selected set, or attach names, converters and element protocols to entities. The entity set is
 * built lazily on the first read of PropertyEntities, which then drops the recorded sets and the
 * property list. All configuration, above all the name-based overloads and All, must therefore
 * happen before that first read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Brivenex.QDF.Core.Conversion;

namespace Brivenex.QDF.Core.IProtocols
{
    public class ProtocolImpl : IProtocol
    {
        /// <summary>
        /// 存储设定的PropertyEntity对象集合
        /// </summary>
        private ISet<PropertyEntity> _propertyEntities = new HashSet<PropertyEntity>(new PropertyEntityEq());
        /// <summary>
        /// 用户手动访问的属性对象集合
        /// </summary>
        private ISet<string> _simpleProperties = new HashSet<string>();
        /// <summary>
        /// 用于存储忽略的属性名称。当调用Ignore(string[] pName)方式时，仅记录属性名称
        /// 当再次获取PropertyEntities属性时，会去比对，如果在所有属性中找到与名称相当的属性，那么则会被忽略掉
        /// </summary>
        private ISet<string> _ignoreProperties = new HashSet<string>();
        /// <summary>
        /// These are the source properties; the field is set to null after PropertyEntities builds
        /// the set, which marks the build as done.
        /// </summary>
        private IEnumerable<PropertyInfo> _properties;
        /// <summary>
        /// Applied to each entity built in PropertyEntities; it is set by Prefix or Sufix, and the
        /// later call replaces the earlier one.
        /// </summary>
        private Func<string, string> MemberNameFormat;

        class PropertyEntityEq : IEqualityComparer<PropertyEntity> {

            public bool Equals(PropertyEntity x, PropertyEntity y)
            {
                return !x.Equals(y);
            }

            public int GetHashCode(PropertyEntity obj)
            {
                return obj.PropertyInfo.Name.GetHashCode();
            }
        }

        public ProtocolImpl(Type type)
            : this(type.GetProperties()) { }

        public ProtocolImpl(IEnumerable<PropertyInfo> properties)
        {
            _properties = properties;
        }
        /// <summary>
        /// 只有当访问此属性时，才开始构建可序列化的属性封装集合，以此考虑性能问题。
        /// 通过用户设置的设置再次去筛选会使用的属性，并生成实际的属性。
        /// </summary>
        public ISet<PropertyEntity> PropertyEntities
        {
            get
            {
                // The build runs only once: after it, this null check turns later reads into a
                // plain return of the cached set.
                if (_properties != null)
                {
                    foreach (PropertyInfo p in _properties)
                    {
                        string pname = p.Name;

                        #region 忽略用户选择性忽略的属性
                        if (_ignoreProperties.Contains(pname))
                        {
                            continue;
                        }
                        #endregion

                        PropertyEntity pEntity = new PropertyEntity(p);

                        #region 简单类型的特殊化处理，所有简单类型都是适合的。只有当用户手动选择时，一组简单类型的属性才应被序列化
                        // A property is kept when its entity reports it serializable, or when it
                        // was explicitly selected and is an enumerable generic type, so a selected
                        // collection property is kept even if it is not serializable on its own.
                        if (pEntity.IsSerializable || (_simpleProperties.Contains(pname) && pEntity.IsEnumerableGenericType))
                        {
                            if(MemberNameFormat != null)
                            {
                                // With Prefix("u_") an entity named Id becomes u_Id; entities made
                                // earlier by CreateOrGet are not passed through this format.
                                pEntity.ChangeName(MemberNameFormat(pEntity.Name));
                            }
                            _propertyEntities.Add(pEntity);
                            #endregion
                        }
                    }
                    // The recorded choices are discarded after use, so Ignore or Selected calls
                    // made after the first read have no effect on the built set.
                    _ignoreProperties.Clear();
                    _simpleProperties.Clear();
                    #region 将属性集合设置为null的原因：因为该集合是不再需要的，该集合的内容将不再被访问
                    _properties = null;
                    #endregion
                }

                return _propertyEntities;
            }
        }
        /// <summary>
        /// 根据给定的属性信息创建一个新的PropertyEntity，如果该对象已存在则直接返回。
        /// </summary>
        /// <param name="propertyInfo"></param>
        /// <returns></returns>
        private PropertyEntity CreateOrGet(PropertyInfo propertyInfo)
        {
            // Looks up by property name with a linear scan, so repeated Name and Converter calls
            // for one property keep changing the same entity.
            PropertyEntity entity = _propertyEntities
                .Where(p => p.PropertyInfo.Name.Equals(propertyInfo.Name))
                .FirstOrDefault();
            if (entity == null)
            {
                entity = new PropertyEntity(propertyInfo);
                _propertyEntities.Add(entity);
            }
            return entity;
        }
        /// <summary>
        /// 根据指定的协议对一组属性进行设置
        /// </summary>
        /// <param name="propertyInfos"></param>
        /// <param name="protocolFalge"></param>
        private void PropertiesFilter(IEnumerable<PropertyInfo> propertyInfos,  ProtocolFalge protocolFalge)
        {
            foreach (PropertyInfo p in propertyInfos)
            {
                // Ignore and Selected each remove the name from the other set, so the later call
                // for a property wins; e.g. Selected then Ignore on Id leaves Id ignored. Any
                // other flag value changes nothing.
                switch (protocolFalge)
                {
                    #region 忽略某些属性是只是将属性名进行记录，因为所有的属性都会被获取，再去剔除指定的属性效率就不咋地
                    case ProtocolFalge.Igonre:
                        _simpleProperties.Remove(p.Name);
                        _ignoreProperties.Add(p.Name);
                        break;
                    case ProtocolFalge.Selected:
                        _ignoreProperties.Remove(p.Name);
                        _simpleProperties.Add(p.Name);
                        break;
                    #endregion
                }
            }
        }

        /// <summary>
        ///  Select a property for setting a deserialized or serialized name.
        /// </summary>
        /// <param name="propertyInfo"></param>
        /// <param name="name"></param>
        public void Name(PropertyInfo propertyInfo,string name)
        {
            // Naming a property also selects it, which clears an earlier Ignore for that name.
            PropertiesFilter(new List<PropertyInfo>() { propertyInfo }, ProtocolFalge.Selected);
            PropertyEntity entity = CreateOrGet(propertyInfo);
            entity.ChangeName(name);
        }
        /// <summary>
        /// Select a property for setting a deserialized or serialized name.
        /// </summary>
        /// <param name="oldPropertyName"></param>
        /// <param name="name"></param>
        public void Name(string oldPropertyName, string name)
        {
            if (string.IsNullOrWhiteSpace(oldPropertyName))
                throw new ArgumentNullException("oldPropertyName");
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentNullException("name");
            // Matching is exact and case-sensitive; this reads _properties, which is null once
            // PropertyEntities has been read.
            PropertyInfo propertyInfo=this._properties
                .Where(p => p.Name.Equals(oldPropertyName))
                .FirstOrDefault();
            if (propertyInfo == null)
                throw new MissingMemberException(this._properties.Select(p => p.ReflectedType.Name).FirstOrDefault(), oldPropertyName);
            this.Name(propertyInfo, name);
        }
        /// <summary>
        /// Ignore some of the attributes.
        /// </summary>
        /// <param name="propertyInfos"></param>
        public void Ignore(IEnumerable<PropertyInfo> propertyInfos)
        {
            PropertiesFilter(propertyInfos, ProtocolFalge.Igonre);
        }
        /// <summary>
        /// Select some of the attributes. At this point if the property type is a enumerable generic that contain intrinsic property,
        /// then be specialized serialization,it is not ignored.
        /// </summary>
        /// <param name="propertyInfos"></param>
        public void Selected(IEnumerable<PropertyInfo> propertyInfos)
        {
            PropertiesFilter(propertyInfos, ProtocolFalge.Selected);
        }

        public void Converter(IEnumerable<PropertyInfo> propertyInfos, IConverter converter)
        {
            // Selection is recorded first; then every listed property gets the converter on its
            // own entity.
            PropertiesFilter(propertyInfos, ProtocolFalge.Selected);
            PropertyEntity entity;
            foreach (var p in propertyInfos)
            {
                entity = CreateOrGet(p);
                entity.Converter(converter);
            }
        }


        public void ElementProtocol(PropertyInfo propertyInfo, IProtocol protocol)
        {
            PropertiesFilter(new List<PropertyInfo>() { propertyInfo }, ProtocolFalge.Selected);
            PropertyEntity entity = CreateOrGet(propertyInfo);
            entity.EnableProtocol(protocol);
        }
        /// <summary>
        /// Apply the given flag to all of the attributes.
        /// </summary>
        /// <param name="protocolFalge"></param>
        public void All(ProtocolFalge protocolFalge)
        {
            // Applies Ignore or Selected to every source property; e.g. All(Igonre) followed by
            // Selected on one property takes only that property's name out of the ignore set.
            PropertiesFilter(_properties,protocolFalge);
        }

        public void Prefix(string preFixName)
        {
            // The prefix is captured in the lambda and prepended when PropertyEntities builds each
            // entity.
            MemberNameFormat = s => preFixName + s;
        }

        public void Sufix(string suFixName)
        {
            MemberNameFormat = s => s + suFixName;
        }

        public void Ignore(params string[] propertyNames)
        {
            // The filter is deferred and runs while PropertiesFilter iterates; names that match no
            // property are skipped silently.
            IEnumerable<PropertyInfo> pInfos = _properties.Where(p=>propertyNames.Contains(p.Name));
            this.Ignore(pInfos);
        }
        public void Selected(params string[] propertyNames)
        {
            IEnumerable<PropertyInfo> pInfos = _properties.Where(p => propertyNames.Contains(p.Name));
            this.Selected(pInfos);
        }

        public void Converter(IConverter converter, params string[] propertyNames)
        {
            IEnumerable<PropertyInfo> pInfos = _properties.Where(p => propertyNames.Contains(p.Name));
            this.Converter(pInfos, converter);
        }

        public void ElementProtocol(string propertyName, IProtocol protocol)
        {
            if (string.IsNullOrWhiteSpace(propertyName))
                throw new ArgumentNullException("name");
            // Lookup is exact by name, the same as in Name(string, string).
            PropertyInfo propertyInfo = _properties.Where(ps => ps.Name.Equals(propertyName)).FirstOrDefault();
            if (propertyInfo == null)
            {
                throw new MissingMemberException(_properties.Select(ps => ps.ReflectedType.Name).FirstOrDefault(), propertyName);
            }
            ElementProtocol(propertyInfo, protocol);
        }
    }
}
