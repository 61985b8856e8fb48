// Stands in for Spring.NET's DbProviderFactoryObject (Spring.Data, Spring.Data.Common): a factory
// object whose product is the IDbProvider for Provider and ConnectionString. Provider is the type
// name of an ADO.NET DbProviderFactory (e.g. "MySql.Data.MySqlClient.MySqlClientFactory,
// MySql.Data") or a registered invariant name. Post-processors see ConnectionString before the
// product is made.
using System;
using System.Data.Common;
using Spring.Objects.Factory;

namespace Spring.Data.Common
{
    public class DbProviderFactoryObject : IFactoryObject
    {
        private IDbProvider _product;

        public string Provider { get; set; }

        public string ConnectionString { get; set; }

        public object GetObject()
        {
            if (_product == null)
            {
                var type = Type.GetType(Provider);
                var factory = type != null
                    ? (DbProviderFactory)type.GetField("Instance").GetValue(null)
                    : DbProviderFactories.GetFactory(Provider);
                _product = new DbProvider(factory, ConnectionString);
            }
            return _product;
        }
    }
}
