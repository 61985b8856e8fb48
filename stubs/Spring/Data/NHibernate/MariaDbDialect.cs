// Not a Spring.NET type: stands in for MySql.Data's GetSchema("Indexes") collection, which the
// NHibernate schema update (LocalSessionFactoryObject.UpdateDatabaseSchema) reads for every
// existing table. MariaDB 10 announces itself as "5.5.5-10.x", and MySql.Data 8.0.31 then reads
// SHOW INDEX's unsigned SEQ_IN_INDEX as Int64 and throws InvalidCastException. This dialect is
// NHibernate's MySQL5Dialect with the index names read from information_schema instead; name it
// as the "dialect" of HibernateProperties on MariaDB. It also registers the SQL Server functions
// the project's HQL calls (len, newid) under their MySQL equivalents.
using System.Data;
using System.Data.Common;
using NHibernate;
using NHibernate.Dialect;
using NHibernate.Dialect.Function;
using NHibernate.Dialect.Schema;

namespace Spring.Data.NHibernate
{
    public class MariaDbDialect : MySQL5Dialect
    {
        public MariaDbDialect()
        {
            RegisterFunction("len", new StandardSQLFunction("char_length", NHibernateUtil.Int32));
            RegisterFunction("newid", new NoArgSQLFunction("rand", NHibernateUtil.Double));
        }

        public override IDataBaseSchema GetDataBaseSchema(DbConnection connection)
        {
            return new MariaDbDataBaseSchema(connection);
        }

        private class MariaDbDataBaseSchema : MySQLDataBaseSchema
        {
            public MariaDbDataBaseSchema(DbConnection connection)
                : base(connection)
            {
            }

            public override DataTable GetIndexInfo(string catalog, string schemaPattern, string tableName)
            {
                using (var command = Connection.CreateCommand())
                {
                    command.CommandText = "SELECT DISTINCT INDEX_NAME FROM information_schema.STATISTICS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @table";
                    var table = command.CreateParameter();
                    table.ParameterName = "@table";
                    table.Value = tableName;
                    command.Parameters.Add(table);
                    var indexes = new DataTable();
                    using (var reader = command.ExecuteReader())
                    {
                        indexes.Load(reader);
                    }
                    return indexes;
                }
            }
        }
    }
}
