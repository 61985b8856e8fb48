// Stands in for Spring.NET's IObjectFactory (Spring.Core, Spring.Objects.Factory): only the two
// members the MELVABEX code calls, object lookup by id and the existence check.
namespace Spring.Objects.Factory
{
    public interface IObjectFactory
    {
        /// <summary>
        /// Returns the object defined under name (an id or an alias). For a factory object the
        /// product is returned; "&amp;name" returns the factory object itself.
        /// </summary>
        object GetObject(string name);

        bool ContainsObject(string name);
    }
}
