using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Brivenex.QDF.Core.DynamicExecutors;
using Brivenex.QDF.Core.IProtocols;

namespace Brivenex.QDF.Core.Binders
{
    /// <summary>
    /// Fills entities from data reader rows by column name, and walks entities property by
    /// property (object to data) raising events for each item and value.
    /// </summary>
    public class Transform : ITransform
    {
        public event EventHandler<DataReadEventArgs> OnNextResultRead;

        public event EventHandler<TransformBeforeEventArgs> OnTransformBefore;

        public event EventHandler<TransformProcessEventArgs> OnTransformProcess;

        public void ModelTransform(IDataReader dr, Object entity, IProtocol protocol)
        {
            var columns = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < dr.FieldCount; i++)
                columns[dr.GetName(i)] = i;
            foreach (PropertyEntity pEntity in protocol.PropertyEntities)
            {
                int ordinal;
                if (!columns.TryGetValue(pEntity.Name, out ordinal))
                    continue;
                object value = dr.IsDBNull(ordinal) ? null : dr.GetValue(ordinal);
                entity.SetPropertyVal(pEntity.PropertyInfo, pEntity.Conveter.ConvertTo(pEntity.PropertyInfo.PropertyType, value));
            }
        }

        /// <summary>
        /// Reads every row of the first result set; each further result set is handed to
        /// OnNextResultRead with its index and the rows read so far.
        /// </summary>
        public IEnumerable ModelsTransform(IDataReader dr, Type type, IProtocol protocol)
        {
            IList result = new List<object>();
            while (dr.Read())
            {
                object entity = Activator.CreateInstance(type);
                ModelTransform(dr, entity, protocol);
                result.Add(entity);
            }
            int index = 1;
            while (dr.NextResult())
            {
                if (OnNextResultRead != null)
                {
                    OnNextResultRead(this, new DataReadEventArgs { Reader = dr, Index = index, Resulted = result });
                }
                index++;
            }
            return result;
        }

        public void OTDTransform(IEnumerable source, IProtocol protocol)
        {
            foreach (object item in source)
            {
                if (OnTransformBefore != null)
                {
                    OnTransformBefore(this, new TransformBeforeEventArgs { Item = item });
                }
                foreach (PropertyEntity pEntity in protocol.PropertyEntities)
                {
                    if (OnTransformProcess != null)
                    {
                        OnTransformProcess(this, new TransformProcessEventArgs { PropertyWapper = pEntity, Value = item.GetPropertyVal(pEntity.PropertyInfo) });
                    }
                }
            }
        }
    }
}
