using System;
using Brivenex.QDF.LinqToHqlProvider;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Dialect;
using NHibernate.Driver;
using NHibernate.Mapping.ByCode;
using NHibernate.Tool.hbm2ddl;

namespace MELVABEX.Tests
{
    public class HqlDept
    {
        public virtual int Id { get; set; }
        public virtual string Name { get; set; }
    }

    public class HqlEmp
    {
        public virtual int Id { get; set; }
        public virtual string Name { get; set; }
        public virtual int Age { get; set; }
        public virtual decimal? Salary { get; set; }
        public virtual DateTime? Birthday { get; set; }
        public virtual DateTime Created { get; set; }
        public virtual HqlDept Dept { get; set; }
        public virtual bool Retired { get; set; }
    }

    /// <summary>
    /// Maps the test entities by the web part's convention (table = class, column = property,
    /// many-to-one for an entity-typed property) on MariaDB, recreates the tables and seeds them.
    /// </summary>
    public class HqlFixture
    {
        public ISessionFactory Factory { get; }
        public HqlEmp Alice, Alan, Bob, Carol, Dave;

        public HqlFixture()
        {
            var mapper = new ConventionModelMapper();
            mapper.IsEntity((t, declared) => t == typeof(HqlDept) || t == typeof(HqlEmp));
            mapper.BeforeMapClass += (insp, t, map) => map.Id(id => id.Generator(Generators.Native));
            var cfg = new Configuration();
            cfg.DataBaseIntegration(db =>
            {
                db.Dialect<MySQL5Dialect>();
                db.Driver<MySqlDataDriver>();
                db.ConnectionString = System.Environment.GetEnvironmentVariable("MELVABEX_TEST_DB")
                    ?? "Server=127.0.0.1;Database=melvabex_test;Uid=melvabex;Pwd=melvabex;CharSet=utf8mb4;SslMode=None";
            });
            cfg.AddMapping(mapper.CompileMappingFor(new[] { typeof(HqlDept), typeof(HqlEmp) }));
            new SchemaExport(cfg).Create(false, true);
            Factory = cfg.BuildSessionFactory();

            var sales = new HqlDept { Name = "Sales" };
            var dev = new HqlDept { Name = "Dev" };
            Alice = Emp("Alice", 25, sales, 3000m, new DateTime(1999, 1, 1));
            Alan = Emp("Alan", 28, dev, null, new DateTime(2100, 1, 1));
            Bob = Emp("Bob", 35, dev, 5000m, null);
            Carol = Emp("Carol", 45, sales, 7000m, new DateTime(1980, 5, 5));
            Carol.Retired = true;
            Dave = Emp("Dave", 35, dev, 4000m, new DateTime(1990, 2, 2));
            using (var s = Factory.OpenSession())
            using (var tx = s.BeginTransaction())
            {
                foreach (var o in new object[] { sales, dev, Alice, Alan, Bob, Carol, Dave })
                {
                    s.Save(o);
                }
                tx.Commit();
            }
        }

        public static HqlEmp Emp(string name, int age, HqlDept dept, decimal? salary, DateTime? birthday)
        {
            return new HqlEmp { Name = name, Age = age, Dept = dept, Salary = salary, Birthday = birthday, Created = new DateTime(2020, 1, 1) };
        }

        public QueryHqlContext Context()
        {
            return new QueryHqlContext(Factory.OpenSession());
        }
    }
}
