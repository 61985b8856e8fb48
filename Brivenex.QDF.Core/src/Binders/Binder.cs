/*
 * Wraps the reflection-based binders for one entity type: it fills entities from name/value
 * collections or data readers, and walks entity collections through the transform pipeline. Each
 * call builds a fresh ModelBinder or Transform, so any handlers attached here last only for that
 * call. When no protocol is given, a default ProtocolImpl over every public property is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Brivenex.QDF.Core.IProtocols;
using System.Collections.Specialized;

namespace Brivenex.QDF.Core.Binders
{
    public sealed class Binder<TEntity> where TEntity : new()
    {
        public void ModelBind(NameValueCollection nameValColl, TEntity tEntity, IProtocol<TEntity> protocol = null)
        {
            IBinder binder = new ModelBinder();
            // The default protocol reads properties from the runtime type of tEntity, so a derived
            // instance also has its extra public properties bound; the other methods use
            // typeof(TEntity).
            binder.ModelBind(nameValColl,tEntity, 
                protocol != null ? protocol.IProtocol : new ProtocolImpl(tEntity.GetType().GetProperties()));
        }

        public IEnumerable<TEntity> ModelBind(NameValueCollection nameValColl, IProtocol<TEntity> protocol = null)
        {
            ModelBinder binder = new ModelBinder();
            // Cast is lazy, so an item that is not a TEntity fails only while the returned
            // sequence is enumerated.
            return binder.ModelsBind(nameValColl, typeof(TEntity),
                protocol != null ? protocol.IProtocol : new ProtocolImpl(typeof(TEntity).GetProperties()))
                .Cast<TEntity>();
        }

        public void ModelTransform(IDataReader reader, TEntity tEntity, IProtocol<TEntity> protocol = null)
        {
            ITransform transform = new Transform();
            transform.ModelTransform(reader,
                tEntity, protocol != null ? protocol.IProtocol : new ProtocolImpl(typeof(TEntity).GetProperties()));
        }

        public IEnumerable<TEntity> ModelTransform(IDataReader reader, IProtocol<TEntity> protocol = null, params EventHandler<DataReadEventArgs>[] nextResultReads)
        {
            Transform transform = new Transform();
            // A params array is never null when callers pass nothing; this check only guards an
            // explicit null argument.
            if (nextResultReads != null)
            {
                foreach (var handle in nextResultReads)
                {
                    transform.OnNextResultRead += handle;
                }
            }
            return transform.ModelsTransform(reader, typeof(TEntity),
                protocol != null ? protocol.IProtocol : new ProtocolImpl(typeof(TEntity).GetProperties()))
                    .Cast<TEntity>();
        }


        public void OTDTransform(IEnumerable<TEntity> source, IProtocol<TEntity> protocol = null,
            EventHandler<TransformBeforeEventArgs> transformBefore = null,
            params EventHandler<TransformProcessEventArgs>[] transformProcess)
        {
            Transform transform = new Transform();
            // transformBefore is optional and attached only when given; each transformProcess
            // handler is then added in array order.
            if (transformBefore != null)
            {
                transform.OnTransformBefore += transformBefore;
            }
            if (transformProcess != null)
            {
                foreach (var eh in transformProcess)
                {
                    transform.OnTransformProcess += eh;
                }
            }
            transform.OTDTransform(source, protocol != null ? protocol.IProtocol : new ProtocolImpl(typeof(TEntity).GetProperties()));
        }
    }
}
