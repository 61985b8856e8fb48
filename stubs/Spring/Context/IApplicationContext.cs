// Stands in for Spring.NET's IApplicationContext (Spring.Core, Spring.Context): the MELVABEX code
// uses it only as an object factory (GetObject, ContainsObject).
using Spring.Objects.Factory;

namespace Spring.Context
{
    public interface IApplicationContext : IObjectFactory
    {
    }
}
