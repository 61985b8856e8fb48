/*
 * Contract for filling an object, or building objects of a given type, from an IDataReader under
 * an IProtocol.
 */
using Brivenex.QDF.Core.IProtocols;
using System;
using System.Collections;
using System.Data;

namespace Brivenex.QDF.Core.Binders
{
    public interface ITransform
    {
        void ModelTransform(IDataReader dr, Object entity ,IProtocol protocol);

        IEnumerable ModelsTransform(IDataReader dr,Type type,IProtocol protocol);
    }
}
