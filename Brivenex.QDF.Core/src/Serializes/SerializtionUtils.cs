using System;
using System.Collections.Generic;
using Brivenex.QDF.Core.DynamicExecutors;
using Brivenex.QDF.Core.IProtocols;

namespace Brivenex.QDF.Core.Serializes
{
    /// <summary>
    /// The walks over a protocol's properties that the JSON and XML serializers share.
    /// </summary>
    public static class SerializtionUtils
    {
        /// <summary>
        /// Calls onObject once for the entity, then onProperty for each property with its value;
        /// without a protocol every public property of the entity's type is used.
        /// </summary>
        public static void SerializeHelper(object entity, IProtocol protocol, Action<PropertyEntity, object> onProperty, Action<object> onObject)
        {
            if (entity == null)
                return;
            if (protocol == null)
                protocol = new ProtocolImpl(entity.GetType());
            if (onObject != null)
                onObject(entity);
            foreach (PropertyEntity propertyEntity in protocol.PropertyEntities)
            {
                onProperty(propertyEntity, entity.GetPropertyVal(propertyEntity.PropertyInfo));
            }
        }

        /// <summary>
        /// Creates an instance of type and hands each property whose name is a key, with its value,
        /// to setter.
        /// </summary>
        public static object JsonDeSerializeHelper(IDictionary<string, object> dictionary, Type type, IProtocol protocol, Action<object, PropertyEntity, object> setter)
        {
            object instance = Activator.CreateInstance(type);
            if (protocol == null)
                protocol = new ProtocolImpl(type);
            foreach (PropertyEntity propertyEntity in protocol.PropertyEntities)
            {
                object value;
                if (dictionary.TryGetValue(propertyEntity.Name, out value))
                {
                    setter(instance, propertyEntity, value);
                }
            }
            return instance;
        }
    }
}
