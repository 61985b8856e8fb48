using NHibernate.Dialect;
using NHibernate.Engine;

namespace MELVABEX.Utils
{
    /// <summary>The kinds of database `CustomerController.InitialsAndCounts.cs` tells apart by name.</summary>
    public static class DatabaseType
    {
        public const string SQLServer = "sqlserver";
        public const string MySql = "mysql";
        public const string Oracle = "oracle";
    }

    /// <summary>
    /// The database the site runs on, as `CustomerController.InitialsAndCounts.cs` reads it: its kind, from the dialect of the
    /// application's session factory, and the prefix of the tables' names (the entities' tables carry none).
    /// </summary>
    public static class Global
    {
        public const string DATABASE_PREFIX = "";

        public static string DATABASE_TYPE
        {
            get
            {
                var sf = MELVABEXAppContext.App.GetObject("SessionFactory") as ISessionFactoryImplementor;
                var dialect = sf == null ? null : sf.Dialect;
                if (dialect is MsSql2000Dialect) return DatabaseType.SQLServer;
                if (dialect is MySQLDialect) return DatabaseType.MySql;
                return dialect == null ? "" : dialect.GetType().Name.ToLowerInvariant();
            }
        }
    }
}
