using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Brivenex.QDF.Core.DynamicExecutors;
using Brivenex.QDF.Core.IProtocols;

namespace Brivenex.QDF.Core.Binders
{
    /// <summary>
    /// Sets properties from name/value pairs by the names the protocol gives them.
    /// </summary>
    public class ModelBinder : IBinder
    {
        public void ModelBind(NameValueCollection nameValColl, Object entity, IProtocol protocol)
        {
            foreach (PropertyEntity pEntity in protocol.PropertyEntities)
            {
                string value = nameValColl[pEntity.Name];
                if (value != null)
                {
                    entity.SetPropertyVal(pEntity.PropertyInfo, pEntity.Conveter.ConvertTo(pEntity.PropertyInfo.PropertyType, value));
                }
            }
        }

        /// <summary>
        /// A name given several times (a=1&amp;a=2) binds one object per value.
        /// </summary>
        public IEnumerable ModelsBind(NameValueCollection nameValColl, Type type, IProtocol protocol)
        {
            IList result = new List<object>();
            ISet<PropertyEntity> entities = protocol.PropertyEntities;
            int count = entities.Select(p => nameValColl.GetValues(p.Name)).Where(v => v != null).Select(v => v.Length).DefaultIfEmpty(0).Max();
            for (int i = 0; i < count; i++)
            {
                object entity = Activator.CreateInstance(type);
                foreach (PropertyEntity pEntity in entities)
                {
                    string[] values = nameValColl.GetValues(pEntity.Name);
                    if (values != null && i < values.Length)
                    {
                        entity.SetPropertyVal(pEntity.PropertyInfo, pEntity.Conveter.ConvertTo(pEntity.PropertyInfo.PropertyType, values[i]));
                    }
                }
                result.Add(entity);
            }
            return result;
        }
    }
}
