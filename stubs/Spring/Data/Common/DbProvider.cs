// Stands in for Spring.NET's DbProvider (Spring.Data, Spring.Data.Common): IDbProvider over an
// ADO.NET DbProviderFactory.
using System.Data;
using System.Data.Common;

namespace Spring.Data.Common
{
    public class DbProvider : IDbProvider
    {
        private readonly DbProviderFactory _factory;

        public DbProvider(DbProviderFactory factory, string connectionString)
        {
            _factory = factory;
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; set; }

        public IDbConnection CreateConnection()
        {
            var connection = _factory.CreateConnection();
            connection.ConnectionString = ConnectionString;
            return connection;
        }
    }
}
