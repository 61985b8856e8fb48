/*
 * Serializes by appending to a caller-supplied StringBuilder and deserializes from a string, each
 * taking an optional typed protocol.
 */
using System.Text;
using Brivenex.QDF.Core.IProtocols;

namespace Brivenex.QDF.Core.Serializes
{
    public interface ISerializtions
    {
        void Serialize<T>(object obj,StringBuilder result,IProtocol<T> protocol=null);

        object Deserialize<T>(string input, IProtocol<T> protocol = null);
    }

}
