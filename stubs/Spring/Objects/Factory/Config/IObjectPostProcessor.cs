// Stands in for Spring.NET's IObjectPostProcessor (Spring.Core, Spring.Objects.Factory.Config):
// objects of the context that implement it are created first and see every other object the
// context creates (MELVABEXObjectFactoryPostProcessor decrypts the DbProviderFactory connection).
namespace Spring.Objects.Factory.Config
{
    public interface IObjectPostProcessor
    {
        /// <summary>Called after the properties are set; the returned object replaces the instance.</summary>
        object PostProcessBeforeInitialization(object instance, string name);

        object PostProcessAfterInitialization(object instance, string objectName);
    }
}
