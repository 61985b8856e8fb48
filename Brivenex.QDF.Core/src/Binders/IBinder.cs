/*
 * Contract for filling an object, or building objects of a given type, from name/value pairs under
 * an IProtocol.
 */
using Brivenex.QDF.Core.IProtocols;
using System;
using System.Collections;
using System.Collections.Specialized;

namespace Brivenex.QDF.Core.Binders
{
    public interface IBinder
    {
        void ModelBind(NameValueCollection nameValColl, Object entity, IProtocol protocol);

        IEnumerable ModelsBind(NameValueCollection nameValColl, Type type, IProtocol protocol);
    }
}
