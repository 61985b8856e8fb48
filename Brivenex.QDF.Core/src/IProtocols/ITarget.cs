/*
 * Describes one property's resolved settings: its PropertyInfo, name, converter, nested protocol
 * and whether it is serializable.
 */
using System.Reflection;
using Brivenex.QDF.Core.Conversion;

namespace Brivenex.QDF.Core.IProtocols
{
    public interface ITarget
    {
        PropertyInfo PropertyInfo { get; }

        string Name { get; }

        IConverter Conveter { get; }

        IProtocol Protocol { get; }

        bool IsSerializable { get; }
    }
}
