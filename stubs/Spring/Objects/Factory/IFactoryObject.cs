// Stands in for Spring.NET's IFactoryObject (Spring.Core, Spring.Objects.Factory): an object that
// the container hands out through its product (LocalSessionFactoryObject, DbProviderFactoryObject).
namespace Spring.Objects.Factory
{
    public interface IFactoryObject
    {
        /// <summary>The product returned for a plain GetObject(id).</summary>
        object GetObject();
    }
}
