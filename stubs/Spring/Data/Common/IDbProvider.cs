// Stands in for Spring.NET's IDbProvider (Spring.Data, Spring.Data.Common): a connection string
// and the ADO.NET provider that opens connections with it.
using System.Data;

namespace Spring.Data.Common
{
    public interface IDbProvider
    {
        string ConnectionString { get; set; }

        /// <summary>A new, unopened connection set to ConnectionString.</summary>
        IDbConnection CreateConnection();
    }
}
